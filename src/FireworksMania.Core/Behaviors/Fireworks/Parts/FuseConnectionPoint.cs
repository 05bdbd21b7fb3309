/*
 * Links a child that carries a collider back to the Fuse above it. The Fuse is found lazily among
 * the parents and cached. SetAsActiveSource flags this point and shows or hides its optional
 * indicator. Both connection interfaces are satisfied by returning itself as the connection point.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Sits on a collider below the Fuse, so the fuse connection tool can find the fuse it is looking at
    /// </summary>
    [DisallowMultipleComponent]
    public class FuseConnectionPoint : MonoBehaviour, IFuseConnectionPoint, IHaveFuseConnectionPoint
    {
        [SerializeField, Tooltip("Shown while this is the source of a new fuse connection")]
        private GameObject _activeSourceIndicator;

        private Fuse _fuse;

        public bool IsActiveSource { get; private set; }
        public Vector3 Position => transform.position;
        public IFuseConnectionPoint ConnectionPoint => this;

        public Fuse Fuse
        {
            get
            {
                if (_fuse == null)
                {
                    // GetComponentInParent also checks this GameObject itself.
                    _fuse = GetComponentInParent<Fuse>();
                }

                return _fuse;
            }
        }

        private void Awake()
        {
            // Hides the indicator so every point starts out inactive.
            SetAsActiveSource(false);
        }

        private void Start()
        {
            if (Fuse == null)
            {
                Debug.LogError("Missing Fuse in parent", this);
            }
        }

        public void SetAsActiveSource(bool isActiveSource)
        {
            IsActiveSource = isActiveSource;

            if (_activeSourceIndicator != null)
            {
                _activeSourceIndicator.SetActive(isActiveSource);
            }
        }
    }
}
