/*
 * Copies input from the InputManager singleton into a first-person controller. Look, run and jump
 * are copied each frame in Update, and movement in FixedUpdate, the same step in which
 * InputManager samples it. Start hands the CharacterController to the controller once both
 * references are present.
 */
using UnityEngine;

namespace FireworksMania.Input
{
    public class InputFpControllerBridge : MonoBehaviour
    {
        [SerializeField]
        private UnityStandardAssets.Characters.FirstPerson.FirstPersonController _fpsController;
        [SerializeField]
        private CharacterController _characterController;

        private void Start()
        {
            if (_fpsController == null)
            {
                Debug.LogError("InputFpControllerBridge is missing FirstPersonController", this);
                return;
            }

            if (_characterController == null)
            {
                Debug.LogError("InputFpControllerBridge is missing CharacterController", this);
                return;
            }

            // This is passed once, after both serialized references have been checked.
            _fpsController.SetCharacterController(_characterController);
        }

        private void Update()
        {
            _fpsController.MouseLook.MouseXAxis = InputManager.Instance.LookDelta.x;
            // Vertical look is multiplied by MouseInvertYModifier, which is -1 with invert-Y on
            // and 1 otherwise; horizontal look is never inverted.
            _fpsController.MouseLook.MouseYAxis = InputManager.Instance.LookDelta.y * InputManager.Instance.MouseInvertYModifier;
            // The controller walks unless the run action is currently held.
            _fpsController.IsWalking = !InputManager.Instance.IsRunning;
            _fpsController.Jump = InputManager.Instance.Jump;
        }
        private void FixedUpdate()
        {
            // Both this and InputManager sample in FixedUpdate, so the value seen here depends on
            // the execution order of the two scripts.
            _fpsController.Movement = InputManager.Instance.Movement;
        }
    }
}
