/*
 * Lets the player carry a rigidbody in front of the camera, rotate it and throw it. Pickup checks
 * reach and starts a coroutine that tweens the body to the hold point, saves its gravity,
 * kinematic, interpolation and layer settings, then makes it kinematic and gravity-free on the
 * hold layer. From then on FixedUpdate snaps it to the hold position each physics step, applying
 * rotation input or keeping its rotation fixed relative to the camera. Throw and Drop restore the
 * saved settings, and holding also ends when the body is destroyed or ends up more than 3 units
 * from the hold point.
 */
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.Interactions
{
    public class ObjectPickup : MonoBehaviour
    {
        /// <summary>
        /// Throwing force starts at 5, grows by 50 per second while charged and is capped at 80.
        /// </summary>
        private float _defaultThrowingForce = 5f;
        private float _throwingForceIncreaseSpeed = 50f;
        private float _maxThrowingForce = 80f;

        public bool IsHoldingObject { get; internal set; }
        public Rigidbody HoldRigidbody { get => _grabbedRigidbody; }
        /// <summary>
        /// Charge fraction for listeners, e.g. 5 / 80 = 0.0625 right after pickup and 1 at full
        /// charge.
        /// </summary>
        public float RelativeThrowingForce { get => _currentThrowingForce / _maxThrowingForce; }

        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private Transform _playerTransform;
        [SerializeField]
        private Transform _holdPosition;
        [SerializeField]
        private LayerMask _holdLayerMask;
        private int _holdLayer;
        private float _currentThrowingForce;
        private Rigidbody _grabbedRigidbody;
        private bool _grabbedRigidbodyWasKinematic;
        private bool _grabbedRigidbodyWasUsingGravity;
        private RigidbodyInterpolation _grabbedRigidbodyInitialInterpolationSetting;
        private Quaternion _grabbedRigidbodyRotationDifference;
        private int _grabbedRigidbodyOriginalLayer;
        private Coroutine _pickUpCoroutine;

        [HideInInspector]
        public UnityEvent OnDroppedObject;
        
        [SerializeField]
        private Vector3 _rotationInput = Vector3.zero;
        /// <summary>
        /// Rotate ignores axis deltas whose magnitude is 0.5 or less and scales the rest by 0.1,
        /// e.g. a delta of 10 becomes 1 degree.
        /// </summary>
        private float _rotationTolerance = 0.5f;
        private float _rotationSensitivity = 0.1f;
        private Quaternion _desiredRotation = Quaternion.identity;
        
        private Vector3 _vector3Zero = Vector3.zero;
        private float _maxHoldDistance = 3f;
        private float _pickUpAnimationSpeedInSeconds = 0.05f;

        private void Awake()
        {
            if (_holdPosition == null)
            {
                Debug.LogError("Missing Transform for '_holdPosition'", this);
            }

            // Turns a single-layer mask into its layer index, e.g. a mask value of 256 (bit 8)
            // gives log2 = 8; with several bits set the truncated result is the highest set bit.
            _holdLayer = (int)Mathf.Log(_holdLayerMask.value, 2); 
        }

        private void FixedUpdate()
        {
            // Covers a held body destroyed elsewhere, which Unity's null check then reports as
            // null.
            ValidateIsHoldingObject();

            // Skipped while the pick-up tween runs, so the tween and this update never both move
            // the body.
            if (IsHoldingObject && !IsPickUpCoroutineRunning())
            {
                UpdatePickedUpObject();
            }
        }

        private void ValidateIsHoldingObject()
        {
            if (_grabbedRigidbody == null && IsHoldingObject)
            {
                Drop();
            }
        }

        private void UpdatePickedUpObject()
        {
            Vector3 pickUpWorldPosition = GetPickupWorldPosition();
            // Distance is measured before the body is moved this step; more than 3 units apart
            // ends the hold.
            if (Vector3.Distance(pickUpWorldPosition, _grabbedRigidbody.transform.position) > _maxHoldDistance)
            {
                Drop();
                return;
            }

            // Rotations about the camera's forward, right and up axes are stacked on the last
            // desired rotation, with the x input negated.
            Quaternion desiredRotation = Quaternion.AngleAxis(_rotationInput.z, _camera.transform.forward) *
                  Quaternion.AngleAxis(_rotationInput.y, _camera.transform.right) *
                  Quaternion.AngleAxis(-_rotationInput.x, _camera.transform.up) * _desiredRotation;

            Quaternion cameraRelativeRotation = _camera.transform.rotation * _grabbedRigidbodyRotationDifference;

            // With no input the body keeps its stored rotation relative to the camera, so it turns
            // with the view.
            _desiredRotation = _rotationInput != _vector3Zero ? desiredRotation : cameraRelativeRotation;
            // Input is consumed each physics step, so rotation continues only while Rotate keeps
            // being called.
            _rotationInput = _vector3Zero;

            // Re-deriving the difference stores any manual rotation so the camera-following branch
            // keeps it in later steps.
            _grabbedRigidbodyRotationDifference = Quaternion.Inverse(_camera.transform.rotation) * _desiredRotation;

            _grabbedRigidbody.position = pickUpWorldPosition;
            _grabbedRigidbody.rotation = _desiredRotation;
            // Position and rotation are written directly on a kinematic body, so physics forces do
            // not move it.
            _grabbedRigidbody.isKinematic = true;
        }

        public void Pickup(Rigidbody lookingAtRigidbody)
        {
            // Reach is measured from the hold point, not from the player or the camera.
            if (!IsObjectWithinReach(lookingAtRigidbody.transform))
            {
                Debug.Log($"Cannot pickup '{lookingAtRigidbody.name}' too far away sadly");
                return;
            }

            // A pick-up still tweening is cancelled so two coroutines never write to the grabbed
            // body at once.
            if (_pickUpCoroutine != null)
            {
                StopCoroutine(_pickUpCoroutine);
                _pickUpCoroutine = null;
            }

            // Holding starts immediately, but FixedUpdate waits for the coroutine to clear
            // _pickUpCoroutine before driving the body.
            IsHoldingObject = true;
            _grabbedRigidbody = lookingAtRigidbody;
            _pickUpCoroutine = StartCoroutine(PickupCoroutine(lookingAtRigidbody));
        }

        private bool IsPickUpCoroutineRunning()
        {
            return _pickUpCoroutine != null;
        }

        private IEnumerator PickupCoroutine(Rigidbody lookingAtRigidbody)
        {
            // Move and rotate to the camera's orientation run together over 0.05 s; the target
            // position is sampled once at the start.
            yield return DOTween.Sequence()
            .Append(lookingAtRigidbody.transform.DOMove(GetPickupWorldPosition(), _pickUpAnimationSpeedInSeconds))
            .Join(lookingAtRigidbody.transform.DORotateQuaternion(_camera.transform.rotation, _pickUpAnimationSpeedInSeconds))
            .WaitForCompletion();

            // Sets rotation of grabbed item to that of the camera
            _grabbedRigidbody.rotation = _camera.transform.rotation;

            // Set initial values on grabbed item's rigibody
            _grabbedRigidbodyWasKinematic = _grabbedRigidbody.isKinematic;
            // Original settings are saved here, after the tween, and read back by
            // RestoreSettingsOnGrabbedRigidbody.
            _grabbedRigidbodyInitialInterpolationSetting = _grabbedRigidbody.interpolation;
            _grabbedRigidbodyWasUsingGravity = _grabbedRigidbody.useGravity;

            // Gets the _grabbedRigidbody's rotation in relation to the camera
            _grabbedRigidbodyRotationDifference = Quaternion.Inverse(_camera.transform.rotation) * _grabbedRigidbody.rotation;

            _grabbedRigidbodyOriginalLayer = _grabbedRigidbody.gameObject.layer;

            // Disabling gravity, freezing rotation and zeroing both velocities stops the body
            // falling or spinning; interpolation smooths it between physics steps.
            _grabbedRigidbody.useGravity = false;
            _grabbedRigidbody.freezeRotation = true;
            _grabbedRigidbody.isKinematic = true;
            _grabbedRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            _grabbedRigidbody.angularVelocity = _vector3Zero;
            _grabbedRigidbody.velocity = _vector3Zero;

            SetLayerRecursively(_grabbedRigidbody.gameObject.transform, _holdLayer);
            _currentThrowingForce = _defaultThrowingForce;
            TryPlayPickupSound();

            // Clearing the handle is what lets FixedUpdate start driving the body.
            _pickUpCoroutine = null;
        }

        /// <summary>
        /// Depth-first; every descendant gets the same layer, so on restore all of them take the
        /// root's saved layer.
        /// </summary>
        private void SetLayerRecursively(Transform root, int layer)
        {
            root.gameObject.layer = layer;
            foreach (Transform child in root)
            {
                SetLayerRecursively(child, layer);
            }
        }

        public void Rotate(Vector2 rotateAxisDelta)
        {
            // The x delta drives rotation about the camera's up axis and also zeroes z.
            if (Mathf.Abs(rotateAxisDelta.x) > _rotationTolerance)
            {
                _rotationInput.x = rotateAxisDelta.x * _rotationSensitivity;
                _rotationInput.z = 0;
            }
            if (Mathf.Abs(rotateAxisDelta.y) > _rotationTolerance)
            {
                _rotationInput.y = rotateAxisDelta.y * _rotationSensitivity;
            }
        }

        public bool IsObjectWithinReach(Transform target)
        {
            // Only a distance strictly below 3 units counts as within reach.
            return Vector3.Distance(GetPickupWorldPosition(), target.position) < _maxHoldDistance;
        }

        private Vector3 GetPickupWorldPosition()
        {
            return _holdPosition.position;
        }

        private void TryPlayPickupSound()
        {
            var playSoundBehavior = _grabbedRigidbody.GetComponent<PlaySoundOnImpactBehavior>();
            if (playSoundBehavior != null)
            {
                playSoundBehavior.PlaySingleImpactSound();
            }
        }

        public void IncreaseThrowingForce()
        {
            // Scaled by frame time: at 60 fps each call adds about 50 × 0.0167 ≈ 0.83, so charging
            // from 5 to 80 takes 75 / 50 = 1.5 s of calls.
            var throwingForceOffset = _currentThrowingForce + (_throwingForceIncreaseSpeed * Time.deltaTime);
            _currentThrowingForce = Mathf.Clamp(throwingForceOffset, _defaultThrowingForce, _maxThrowingForce);

            // Listeners receive the 0 to 1 fraction, not the raw force.
            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(RelativeThrowingForce));
        }

        public void Throw()
        {
            if (_grabbedRigidbody != null)
            {
                // Default aim is a point 20 units along the view from the viewport centre (0.5
                // units in front of the camera), taken relative to the hold point.
                var directionToTarget = (_camera.ViewportToWorldPoint(Vector3.one * 0.5f) + _camera.transform.forward * 20f - _holdPosition.position).normalized;
                // The ray starts 2 units ahead along the view; a hit more than 1 unit beyond that
                // replaces the default aim with the hit point, while nearer hits keep the default.
                if (Physics.Raycast(_camera.ViewportToWorldPoint(Vector3.one * 0.5f) + _camera.transform.forward * 2, _camera.transform.forward, out RaycastHit hit))
                {
                    if (hit.distance > 1f)
                    {
                        directionToTarget = (hit.point - _holdPosition.position).normalized;
                    }
                }

                // Settings are restored before the impulse, so a body that was not kinematic
                // originally is dynamic again and can take the force.
                RestoreSettingsOnGrabbedRigidbody();

                // Scaling by half the mass makes the speed change independent of mass: impulse /
                // mass = force × 0.5, e.g. 2.5 units per second at the default 5 and 40 at 80.
                _grabbedRigidbody.AddForce(
                    directionToTarget * (_currentThrowingForce * (_grabbedRigidbody.mass * 0.5f)), ForceMode.Impulse
                );
                // Drop restores the settings a second time and clears the reference.
                Drop();
            }
        }

        public void Drop()
        {
            // Can be called with nothing held; the event and the broadcast still fire, with the
            // force reported as 0.
            IsHoldingObject = false;
            if (_pickUpCoroutine != null)
            {
                // Stops a pending pick-up so it cannot apply hold settings after the drop.
                StopCoroutine(_pickUpCoroutine);
                _pickUpCoroutine = null;
            }

            if (_grabbedRigidbody != null)
            {
                RestoreSettingsOnGrabbedRigidbody();
                _grabbedRigidbody = null;
            }
            
            OnDroppedObject.Invoke();
            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(0f));
        }

        private void RestoreSettingsOnGrabbedRigidbody()
        {
            _grabbedRigidbody.useGravity = _grabbedRigidbodyWasUsingGravity;
            // Rotation is unfrozen outright rather than restored from a saved value.
            _grabbedRigidbody.freezeRotation = false;
            _grabbedRigidbody.isKinematic = _grabbedRigidbodyWasKinematic;
            _grabbedRigidbody.interpolation = _grabbedRigidbodyInitialInterpolationSetting;
            SetLayerRecursively(_grabbedRigidbody.gameObject.transform, _grabbedRigidbodyOriginalLayer);
        }
    }
}
