/*
 * Keeps a four-wheeled vehicle's visible wheel meshes in step with its physics wheel colliders,
 * and moves the rigidbody's centre of mass to a marker transform. Start reads the Rigidbody on the
 * same object once. Update then copies each collider's world pose onto its paired wheel transform
 * every frame, so the visuals follow suspension travel and steering.
 */
using UnityEngine;

namespace FireworksMania.Props
{
    public class CarBehavior : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private Transform _centerOfMass;

        [Header("Wheel Transforms")]
        [SerializeField] private Transform _wheelTransformFrontLeft;
        [SerializeField] private Transform _wheelTransformFrontRight;
        [SerializeField] private Transform _wheelTransformRearLeft;
        [SerializeField] private Transform _wheelTransformRearRight;


        [Header("Wheel Colliders")]
        [SerializeField] private WheelCollider _wheelColliderFrontLeft;
        [SerializeField] private WheelCollider _wheelColliderFrontRight;
        [SerializeField] private WheelCollider _wheelColliderRearLeft;
        [SerializeField] private WheelCollider _wheelColliderRearRight;

        private Rigidbody _rigidbody;

        /// <summary>
        /// Scratch values that GetWorldPose overwrites on every call; they carry nothing from one
        /// wheel to the next.
        /// </summary>
        private Vector3 _wheelPositionHolder = Vector3.zero;
        private Quaternion _wheelQuaternionHolder = Quaternion.identity;

        private void Start()
        {
            _rigidbody = GetComponent<Rigidbody>();
            if(_rigidbody == null)
            {
                Debug.LogError("Missing rigidbody", this);
            }

            // The marker's local position equals rigidbody-local space only when the marker is a
            // direct child of this object.
            _rigidbody.centerOfMass = _centerOfMass.localPosition;
        }

        private void Update()
        {
            UpdateWheel(_wheelColliderFrontLeft, _wheelTransformFrontLeft);
            UpdateWheel(_wheelColliderFrontRight, _wheelTransformFrontRight);
            UpdateWheel(_wheelColliderRearLeft, _wheelTransformRearLeft);
            UpdateWheel(_wheelColliderRearRight, _wheelTransformRearRight);
        }

        private void UpdateWheel(WheelCollider wheelCollider, Transform wheelTransform)
        {
            wheelCollider.GetWorldPose(out _wheelPositionHolder, out _wheelQuaternionHolder);
            wheelTransform.position = _wheelPositionHolder;
            wheelTransform.rotation = _wheelQuaternionHolder;
        }
    }
}
