/*
 * Draws a thin line and a small sphere from a target straight down to the first surface beneath it
 * as a placement guide. ShowMarkerFor sets the target and shows both, Update recomputes the end
 * point every frame while a target is set, and ResetMarker hides them again.
 */
using UnityEngine;

namespace FireworksMania.Interactions
{
    [RequireComponent(typeof(LineRenderer))]
    public class PlacementMarker : MonoBehaviour
    {
        public bool HaveTarget { get => _targetTransform != null; }

        [Header("General")]
        [SerializeField]
        private Material _lineMaterial;
        [SerializeField]
        private LayerMask _collisionLayers;

        private LineRenderer _line;
        private GameObject _cursor;
        private Transform _targetTransform;

        private void Awake()
        {
            _line = GetComponent<LineRenderer>();
            _line.positionCount = 2;
            _line.startWidth = 0.01f;
            _line.endWidth = 0.01f;
            _line.material = _lineMaterial;
            _line.enabled = false;

            // The sphere cursor shares the line material and loses its collider, so it neither
            // blocks raycasts nor collides.
            _cursor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _cursor.transform.localScale = new Vector3(0.08f, 0.08f, 0.08f);
            _cursor.transform.SetParent(transform);
            _cursor.GetComponent<MeshRenderer>().material = _lineMaterial;
            Destroy(_cursor.GetComponent<Collider>());
            _cursor.SetActive(false);
        }

        private void Update()
        {
            if (HaveTarget)
            {
                // Fallback when nothing is hit: the point directly below the target at height 0.
                Vector3 endPosition = new Vector3(_targetTransform.position.x, 0, _targetTransform.position.z);
                // Casts 10 units down, on the configured layers only.
                RaycastHit[] hits = Physics.RaycastAll(_targetTransform.position, Vector3.down, 10, _collisionLayers);
                // RaycastAll results come back unordered, so they are sorted to pick the nearest
                // hit that is not the target itself.
                System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                for(int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].transform != _targetTransform)
                    {
                        endPosition = hits[i].point;
                        break;
                    }
                }

                _line.SetPosition(0, _targetTransform.position);
                _line.SetPosition(1, endPosition);
                _cursor.transform.position = endPosition;
            }
        }

        public void ShowMarkerFor(Transform target)
        {
            _targetTransform = target;
            _cursor.SetActive(true);
            _line.enabled = true;
        }

        public void ResetMarker()
        {
            _targetTransform = null;
            _cursor.SetActive(false);
            _line.enabled = false;
        }
    }
}
