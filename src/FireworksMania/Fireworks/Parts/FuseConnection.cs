/*
 * Draws a line between two fuses and, once either ignites, burns along it and ignites the other.
 * SetupConnection stores the fuses, subscribes one handler to both ignition events and draws the
 * first line; until that succeeds, Update and LateUpdate do nothing. The first ignition fixes the
 * direction. Update advances the burn and, when it reaches the current gap, ignites the far fuse
 * and destroys the connection, while LateUpdate redraws the line from the burn point. A connection
 * whose fuse is gone also destroys itself.
 */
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
        private LineRenderer _lineRenderer;
        private FuseConnectionMetadata _type;
        private Fuse _burnFromFuse;
        private Fuse _burnToFuse;
        private float _burnedDistance;
        private bool _isSetup;
        private bool _isBurning;

        public Fuse FuseA { get; private set; }
        public Fuse FuseB { get; private set; }

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            _lineRenderer.positionCount = 2;
        }

        public void SetupConnection(Fuse fuseA, Fuse fuseB, FuseConnectionMetadata type)
        {
            // On invalid input the object is destroyed with _isSetup still false, so Update never
            // acts on it.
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
            // Only the first ignition counts, so the other fuse igniting mid-burn neither restarts
            // nor reverses the flame.
            if (_isBurning)
            {
                return;
            }

            _isBurning = true;
            _burnFromFuse = ignitedFuse;
            _burnToFuse = ignitedFuse == FuseA ? FuseB : FuseA;
            _burnedDistance = 0f;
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

            if (!_isBurning)
            {
                return;
            }

            // Example: at 0.5 m/s with fuses 2 m apart, the far fuse ignites after 4 s; the gap is
            // re-measured every frame, so moving a fuse changes the remaining time.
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
            var from = GetPosition(_isBurning ? _burnFromFuse : FuseA);
            var to = GetPosition(_isBurning ? _burnToFuse : FuseB);

            if (_isBurning)
            {
                var length = GetLength();
                // Example: a 2 m gap with 0.5 m burned puts the start a quarter of the way to the
                // target; Clamp01 holds it at the target on overshoot, and a zero gap skips the
                // division.
                from = length > 0f ? Vector3.Lerp(from, to, Mathf.Clamp01(_burnedDistance / length)) : to;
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
            // Equals(null) also reports a destroyed Unity object as null, where != on a type other
            // than UnityEngine.Object compares references only; otherwise the fuse's own position
            // is used.
            if (connectionPoint != null && !connectionPoint.Equals(null))
            {
                return connectionPoint.Position;
            }

            return fuse.transform.position;
        }

        /// <summary>
        /// Unsubscribing keeps fuses that outlive this connection from calling its handler.
        /// </summary>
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
