/*
 * Setup must hand it a rigidbody before TurnOn. TurnOn starts a countdown of _thrustTime, which
 * FixedUpdate spends by applying the force once per physics step. Thrust ends when the countdown
 * runs out or the rigidbody is gone, and TurnOff stops the effect. Disabling the component also
 * stops it.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Pushes a rigidbody along this transform's up direction for its thrust time
    /// </summary>
    public class Thruster : MonoBehaviour
    {
        [SerializeField]
        private float _thrustForce = 20f;
        [SerializeField, Tooltip("Seconds the thruster pushes once turned on")]
        private float _thrustTime = 2f;
        [SerializeField]
        private ForceMode _forceMode = ForceMode.Force;
        [SerializeField]
        private ParticleSystem _thrustEffect;

        private Rigidbody _rigidbody;
        private float _remainingThrustTime;

        public bool IsThrusting { get; private set; }

        public void Setup(Rigidbody rigidbody)
        {
            _rigidbody = rigidbody;
        }

        public void TurnOn()
        {
            if (_rigidbody == null)
            {
                Debug.LogError("Missing Rigidbody, Setup must be called before the thruster is turned on", this);
                return;
            }

            IsThrusting = true;
            // With 2 s at a fixed step of 0.02 s this gives about 100 pushes, and the step after
            // the last one turns it off.
            _remainingThrustTime = _thrustTime;

            if (_thrustEffect != null)
            {
                _thrustEffect.Play();
            }
        }

        private void FixedUpdate()
        {
            if (!IsThrusting)
            {
                return;
            }

            // Checked before pushing, so a rigidbody destroyed mid-thrust ends the thrust instead
            // of being used.
            if (_rigidbody == null || _remainingThrustTime <= 0f)
            {
                TurnOff();
                return;
            }

            _rigidbody.AddForce(transform.up * _thrustForce, _forceMode);
            _remainingThrustTime -= Time.fixedDeltaTime;
        }

        private void TurnOff()
        {
            IsThrusting = false;

            if (_thrustEffect != null)
            {
                _thrustEffect.Stop();
            }
        }

        private void OnDisable()
        {
            // FixedUpdate doesn't run while disabled, so without this IsThrusting would stay true
            // and anything waiting on it would keep waiting.
            if (IsThrusting)
            {
                TurnOff();
            }
        }
    }
}
