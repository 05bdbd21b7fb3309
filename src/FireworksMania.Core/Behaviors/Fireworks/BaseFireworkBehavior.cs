using System;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks
{
    public class BaseFireworkBehavior : MonoBehaviour
    {
        [SerializeField]
        private Fuse _fuse;

        public event Action<BaseFireworkBehavior> OnDestroyed;

        public Fuse Fuse => _fuse;
        public bool IsUsed { get; private set; }

        protected virtual void Start()
        {
            if (_fuse == null)
            {
                Debug.LogError("Missing Fuse", this);
                return;
            }

            _fuse.OnFuseCompleted += OnFuseCompleted;
        }

        private void OnFuseCompleted(Fuse fuse)
        {
            if (IsUsed)
            {
                return;
            }

            IsUsed = true;
            OnUsed();
        }

        /// <summary>
        /// Invoked when the fuse has burned, the firework does its thing and is then removed
        /// </summary>
        protected virtual void OnUsed()
        {
            if (CoreSettings.AutoDespawnFireworks)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_fuse != null)
            {
                _fuse.OnFuseCompleted -= OnFuseCompleted;
            }

            OnDestroyed?.Invoke(this);
        }
    }
}
