using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Fireworks.Parts
{
    /// <summary>
    /// A fuse strip between two fuses: when one of them ignites, the flame runs along the strip and ignites the other one
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class FuseConnection : MonoBehaviour
    {
        [SerializeField, Tooltip("Optional effect following the flame along the connection")]
        private Transform _flameEffect;

        private LineRenderer _lineRenderer;
        private FuseConnectionMetadata _type;
        private Fuse _burnFromFuse;
        private Fuse _burnToFuse;
        private float _burnedDistance;
        private bool _isSetup;

        public Fuse FuseA { get; private set; }
        public Fuse FuseB { get; private set; }
        public bool IsBurning { get; private set; }

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            _lineRenderer.positionCount = 2;

            if (_flameEffect != null)
            {
                _flameEffect.gameObject.SetActive(false);
            }
        }

        public void SetupConnection(Fuse fuseA, Fuse fuseB, FuseConnectionMetadata type)
        {
            if (fuseA == null || fuseB == null || type == null)
            {
                Debug.LogError("Missing fuse or fuse connection type", this);
                Destroy(gameObject);
                return;
            }

            FuseA = fuseA;
            FuseB = fuseB;
            _type = type;
            _isSetup = true;

            _lineRenderer.material = type.Material;
            FuseA.OnFuseIgnited += OnFuseIgnited;
            FuseB.OnFuseIgnited += OnFuseIgnited;

            UpdateLine();
        }

        private void OnFuseIgnited(Fuse ignitedFuse)
        {
            if (IsBurning)
            {
                return;
            }

            IsBurning = true;
            _burnFromFuse = ignitedFuse;
            _burnToFuse = ignitedFuse == FuseA ? FuseB : FuseA;
            _burnedDistance = 0f;

            if (_flameEffect != null)
            {
                _flameEffect.gameObject.SetActive(true);
            }
        }

        private void Update()
        {
            if (!_isSetup)
            {
                return;
            }

            if (FuseA == null || FuseB == null)
            {
                Destroy(gameObject);
                return;
            }

            if (!IsBurning)
            {
                return;
            }

            _burnedDistance += _type.BurnRateInMeterPerSecond * Time.deltaTime;
            if (_burnedDistance >= GetLength())
            {
                _burnToFuse.IgniteInstant();
                _isSetup = false;
                Destroy(gameObject);
            }
        }

        private void LateUpdate()
        {
            if (_isSetup && FuseA != null && FuseB != null)
            {
                UpdateLine();
            }
        }

        private void UpdateLine()
        {
            var from = GetPosition(IsBurning ? _burnFromFuse : FuseA);
            var to = GetPosition(IsBurning ? _burnToFuse : FuseB);

            if (IsBurning)
            {
                var length = GetLength();
                from = length > 0f ? Vector3.Lerp(from, to, Mathf.Clamp01(_burnedDistance / length)) : to;

                if (_flameEffect != null)
                {
                    _flameEffect.position = from;
                }
            }

            _lineRenderer.SetPosition(0, from);
            _lineRenderer.SetPosition(1, to);
        }

        private float GetLength()
        {
            return Vector3.Distance(GetPosition(FuseA), GetPosition(FuseB));
        }

        private static Vector3 GetPosition(Fuse fuse)
        {
            var connectionPoint = fuse.ConnectionPoint;
            if (connectionPoint != null && !connectionPoint.Equals(null))
            {
                return connectionPoint.Position;
            }

            return fuse.transform.position;
        }

        private void OnDestroy()
        {
            if (FuseA != null)
            {
                FuseA.OnFuseIgnited -= OnFuseIgnited;
            }

            if (FuseB != null)
            {
                FuseB.OnFuseIgnited -= OnFuseIgnited;
            }
        }
    }
}
