using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class FirstPersonController : MonoBehaviour
    {
        [SerializeField]
        private Transform _cameraTransform;
        [SerializeField]
        private float _walkSpeed = 5f;
        [SerializeField]
        private float _runSpeed = 10f;
        [SerializeField]
        private float _jumpSpeed = 5f;
        [SerializeField]
        private float _stickToGroundForce = 2f;
        [SerializeField]
        private float _gravityMultiplier = 2f;
        [SerializeField]
        private MouseLook _mouseLook = new MouseLook();

        private CharacterController _characterController;
        private float _verticalSpeed;
        private bool _jump;
        private bool _isRotationLocked;

        public MouseLook MouseLook => _mouseLook;
        public bool IsWalking { get; set; } = true;
        public Vector2 Movement { get; set; }

        public bool Jump
        {
            get => _jump;
            set
            {
                if (value)
                {
                    _jump = true;
                }
            }
        }

        private void Awake()
        {
            if (_cameraTransform == null)
            {
                Debug.LogError("Missing camera transform", this);
            }
            else
            {
                _mouseLook.Init(_cameraTransform);
            }

            Messenger.AddListener<MessengerEventPlayerLockRotationRequest>(FirstPersonController_LockRotationRequest);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPlayerLockRotationRequest>(FirstPersonController_LockRotationRequest);
        }

        public void SetCharacterController(CharacterController characterController)
        {
            _characterController = characterController;
        }

        public void ResetMovement(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
            if (_cameraTransform != null)
            {
                _mouseLook.ResetPitch(_cameraTransform);
            }

            Movement = Vector2.zero;
            _verticalSpeed = 0f;
            _jump = false;
        }

        private void FirstPersonController_LockRotationRequest(MessengerEventPlayerLockRotationRequest arg)
        {
            _isRotationLocked = arg.LockRotation;
        }

        private void Update()
        {
            if (!_isRotationLocked && _cameraTransform != null)
            {
                _mouseLook.LookRotation(transform, _cameraTransform);
            }
        }

        private void FixedUpdate()
        {
            if (_characterController == null)
            {
                return;
            }

            Vector2 input = Movement.sqrMagnitude > 1f ? Movement.normalized : Movement;
            Vector3 move = (transform.forward * input.y + transform.right * input.x) * (IsWalking ? _walkSpeed : _runSpeed);

            if (_characterController.isGrounded)
            {
                _verticalSpeed = _jump ? _jumpSpeed : -_stickToGroundForce;
            }
            else
            {
                _verticalSpeed += Physics.gravity.y * _gravityMultiplier * Time.fixedDeltaTime;
            }

            _jump = false;
            move.y = _verticalSpeed;
            _characterController.Move(move * Time.fixedDeltaTime);
        }
    }
}
