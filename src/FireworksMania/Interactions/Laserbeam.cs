/*
 * Draws a scrolling textured beam with a LineRenderer from a start point, curving through a mid
 * point, to an effect placed at a raycast hit on a target. StartBeam parents the effect to the
 * target at the hit point and enables the line one frame later. UpdateBeam feeds the start and mid
 * points, and LateUpdate recomputes the curve toward the effect's current position and scrolls the
 * texture every frame. StopBeam hides the line and returns the effect to this object. StartBeam
 * relies on Start having run, since Start assigns the LineRenderer and sizes the point buffer.
 */
using FireworksMania.Core.Messaging;
using System.Collections;
using UnityEngine;

namespace FireworksMania.Interactions
{
    [RequireComponent(typeof(LineRenderer))]
    public class Laserbeam : MonoBehaviour
    {
        /// <summary>
        /// Cached shader property id for the main texture, whose offset LateUpdate scrolls.
        /// </summary>
        private readonly int MainTex = Shader.PropertyToID("_MainTex");

        [Header("Line Renderer Settings")]
        [Space(5)]
        [SerializeField]
        private Vector2 _uvAnimationRate = new Vector2(1.0f, 0);
        [SerializeField]
        private int _arcResolution = 12;
        private Vector2 _uvOffset = Vector2.zero;
        private Vector3[] _inputPoints;
        private LineRenderer _lineRenderer;

        [Tooltip("Effect that is shown where the laser/beam hits the target")]
        [SerializeField]
        private GameObject _attachEffectPrefab;
        
        private Transform _attachEffect;
        /// <summary>
        /// Parent the effect had when created (this transform); StopLineRenderer moves the effect
        /// back under it.
        /// </summary>
        private Transform _attachEffectOriginalParent;

        /// <summary>
        /// The start point of the visual arc will <b>not</b> be moved. Therefore it is usually the player's fingers or similar.
        /// </summary>
        private Vector3 _startPoint;

        /// <summary>
        /// The middle point of the visual arc. It will be automatically moved towards the <see cref="_startPoint"/> when the arc is calculated.
        /// </summary>
        private Vector3 _midPoint;

        private void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();

            if (_lineRenderer == null)
            {
                Debug.LogError($"Laserbeam is missing a {nameof(LineRenderer)} components!", this);
                return;
            }

            _inputPoints = new Vector3[_arcResolution];
            _lineRenderer.enabled = false;

            EnsureAttachEffectExists();
            // The effect stays hidden until StartBeam places it on a target.
            _attachEffect.gameObject.SetActive(false);
            
            // Default start point until UpdateBeam supplies one.
            _startPoint = this.transform.position;
        }
        
        /// <summary>
        /// Instantiates the effect under this transform only when it does not exist yet; a
        /// StartBeam call runs this too, so an effect destroyed together with an earlier target is
        /// recreated.
        /// </summary>
        private void EnsureAttachEffectExists()
        {
            if(_attachEffect == null)
            {
                _attachEffect = Instantiate(_attachEffectPrefab, Vector3.zero, Quaternion.identity, this.transform).transform;
                _attachEffectOriginalParent = _attachEffect.parent;
            }
        }

        public void StartBeam(GameObject targetGameObject, RaycastHit hitInfo)
        {
            // A null target leaves the beam as it was.
            if (targetGameObject != null)
            {
                EnsureAttachEffectExists();
                
                StartLineRenderer(targetGameObject, hitInfo);
            }
        }

        /// <summary>
        /// Only stores the points; they are used at the next LateUpdate or by the delayed first
        /// frame in DelayFrame.
        /// </summary>
        public void UpdateBeam(Vector3 startPosition, Vector3 midPosition)
        {
            _startPoint = startPosition;
            _midPoint = midPosition;
        }

        public void StopBeam()
        {
            StopLineRenderer();
        }

        /// <summary>
        /// LateUpdate runs after every Update, so points passed to UpdateBeam in Update during this
        /// frame are already applied.
        /// </summary>
        private void LateUpdate()
        {
            if (!_lineRenderer.enabled)
                return;

            // NOTE: this discrepancy can happen if a different component has destroyed the game object 
            if (_attachEffect == null)
            {
                StopLineRenderer();
                return;
            }

            UpdateArcPoints(_startPoint, _midPoint, _attachEffect.position);
            // The offset keeps accumulating; for example, a rate of (1, 0) at 60 fps lowers U by
            // about 0.0167 each frame.
            _uvOffset -= _uvAnimationRate * Time.deltaTime;
            _lineRenderer.material.SetTextureOffset(MainTex, _uvOffset);
            _lineRenderer.SetPositions(_inputPoints);
        }

        private void StartLineRenderer(GameObject targetGameObject, RaycastHit hitInfo)
        {
            _lineRenderer.positionCount = _arcResolution;
            // Parenting to the target makes the hit point follow the target as it moves.
            _attachEffect.SetParent(targetGameObject.transform);
            // Converts the world hit point into the target's local space, which is now the
            // effect's parent space.
            _attachEffect.localPosition = targetGameObject.transform.InverseTransformPoint(hitInfo.point);
            // Scale is now relative to the new parent, so a scaled target also scales the effect.
            _attachEffect.localScale = Vector3.one;
            // Turns the effect so its up axis points along the surface normal.
            _attachEffect.rotation = Quaternion.FromToRotation(Vector3.up, hitInfo.normal);
            _attachEffect.gameObject.SetActive(true);

            // NOTE: there is a delay to cope with positions that will only initialize after awake/start
            StartCoroutine(DelayFrame());
        }

        /// <summary>
        /// Waits one frame, fills in the curve, then shows the line, so the first frame drawn
        /// already has valid points.
        /// </summary>
        private IEnumerator DelayFrame()
        {
            yield return null;
            
            UpdateArcPoints(_startPoint, _midPoint, _attachEffect.position);
            _lineRenderer.enabled = true;
        }

        private void StopLineRenderer()
        {
            _lineRenderer.enabled = false;
            // Collapses every point to the origin and writes them before clearing, so no old curve
            // stays in the renderer.
            UpdateArcPoints(Vector3.zero, Vector3.zero, Vector3.zero);
            _lineRenderer.SetPositions(_inputPoints);

            // Either reference can be null when the effect was destroyed together with its target.
            if(_attachEffect != null && _attachEffectOriginalParent != null)
            {
                _attachEffect.SetParent(_attachEffectOriginalParent);
                _attachEffect.localPosition = Vector3.zero;
                _attachEffect.gameObject.SetActive(false);
            }
            
            _lineRenderer.positionCount = 0;
        }

        /// <summary>
        /// Fills the buffer with a quadratic Bezier curve from a to c with control point b. Points
        /// 0 to n-2 use t = i/(n-1), and the last point is set to c exactly. At t = 0.5 the point
        /// is 0.25a + 0.5b + 0.25c; with 12 points, point 0 is a and point 11 is c.
        /// </summary>
        private void UpdateArcPoints(Vector3 a, Vector3 b, Vector3 c)
        {
            // Pulls the control point 60% of the way from a toward the given mid point; for
            // example, a at 0 and b at 10 give 6.
            b = Vector3.Lerp(a, b, 0.6f);

            for (int i = 0; i < _arcResolution - 1; i++)
            {
                float t = (float)i / (_arcResolution - 1);
                _inputPoints[i] = Vector3.Lerp(Vector3.Lerp(a, b, t), Vector3.Lerp(b, c, t), t);
            }

            _inputPoints[_arcResolution - 1] = c;
        }

        /// <summary>
        /// Exposes the effect's transform; while a beam is active it is parented to the target and
        /// marks where the beam lands.
        /// </summary>
        public Transform AttachedEffectTransform => _attachEffect.transform;
    }
}
