/*
 * Bobs the tool's local position side to side and up and down in proportion to how fast the player
 * transform moves, with speed measured from its change in position each frame.
 */
using DG.Tweening;
using UnityEngine;

namespace FireworksMania.Interactions.Tools {
    public class ToolsBobbing : MonoBehaviour {
        [SerializeField]
        private Transform _playerTransform;

        public float bobFrequency = 10f;
        public float bobSharpness = 10f;
        public float defaultBobAmount = 0.05f;
        public float aimingBobAmount = 0.02f;
        private float _maxSpeedOnGround = 4f;
        private float _sprintSpeedModifier = 2f;

        private float _toolBobFactor;
        private Vector3 _lastCharacterPosition;
        private Vector3 _toolBobLocalPosition;
        private Vector3 _toolMainLocalPosition;

        private void Start()
        {
            if (_playerTransform == null) {
                Debug.LogError("Missing Player transform", this);
            }

            // Store the initial local position of the tool
            _toolMainLocalPosition = transform.localPosition;
        }

        /// <summary>
        /// Runs in LateUpdate, so the player's movement from this frame's Update is already
        /// included.
        /// </summary>
        void LateUpdate()
        {
            UpdateToolBobbing();
        }

        void UpdateToolBobbing()
        {
            // Frames with zero delta time are skipped to avoid dividing by zero, for example while
            // paused, and the stored last position is not updated on them.
            if (Time.deltaTime > 0f)
            {
                Vector3 playerCharacterVelocity = (_playerTransform.position - _lastCharacterPosition) / Time.deltaTime;


                // Speed is divided by 4 × 2 = 8: moving at 4 units per second gives 0.5, and
                // anything at or above 8 gives 1.
                float normalizedSpeedRatio = Mathf.Clamp01(playerCharacterVelocity.magnitude / (_maxSpeedOnGround * _sprintSpeedModifier));

                // Calculate vertical and horizontal bobbing values 
                _toolBobFactor = Mathf.Lerp(_toolBobFactor, normalizedSpeedRatio, bobSharpness * Time.deltaTime);
                float bobAmount = defaultBobAmount * _toolBobFactor;
                float bobHorizontalOffset = Mathf.Sin(Time.time * bobFrequency) * bobAmount;
                // The vertical offset runs at twice the horizontal frequency and stays between 0
                // and bobAmount, since sin × 0.5 + 0.5 lies between 0 and 1.
                float bobVerticalOffset = ((Mathf.Sin(Time.time * bobFrequency * 2f) * 0.5f) + 0.5f) * bobAmount;

                // Apply tool bob
                _toolBobLocalPosition.x = bobHorizontalOffset;
                _toolBobLocalPosition.y = Mathf.Abs(bobVerticalOffset);

                // Set the final position of the tool
                transform.localPosition = _toolMainLocalPosition + _toolBobLocalPosition;

                // Save the character's current position (needed for next frame)
                _lastCharacterPosition = _playerTransform.position;
            }
        }
    }
}
