/*
 * Detonates an explosion, at most once per running duration. Explode records when the explosion
 * ends, plays the optional effect and broadcasts the optional sound. It then gathers the colliders
 * in a sphere of _range and broadcasts one explosion-force message per distinct rigidbody and one
 * ignition message per distinct ignitable. Nothing is pushed or lit here; the listeners of those
 * messages do that. BaseFireworkBehavior waits on IsExploding.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Pushes rigidbodies and ignites ignitables within range, the forces themselves are applied by the FireworksManager
    /// </summary>
    public class ExplosionBehavior : MonoBehaviour
    {
        [SerializeField]
        private float _explosionForce = 1000f;
        [SerializeField]
        private float _range = 10f;
        [SerializeField]
        private float _upwardsModifier = 1f;
        [SerializeField]
        private ForceMode _forceMode = ForceMode.Impulse;
        [SerializeField, Tooltip("Ignition force applied to every ignitable within range")]
        private float _ignitionForce = 500f;
        [SerializeField, Tooltip("Seconds the explosion lasts, e.g. for its effect to finish")]
        private float _duration = 3f;
        [SerializeField]
        private ParticleSystem _explosionEffect;
        [SerializeField, SoundGroup]
        private string _explosionSound;

        /// <summary>
        /// Separates "never exploded" from an end time that Time.time has not yet reached.
        /// </summary>
        private bool _hasExploded;
        private float _explosionEndTime;

        // Based on time (not Update), so it also ends if this GameObject gets deactivated
        public bool IsExploding => _hasExploded && Time.time < _explosionEndTime;

        public void Explode()
        {
            // Only a running explosion is ignored; once its duration has passed, Explode can go
            // off again.
            if (IsExploding)
            {
                return;
            }

            _hasExploded = true;
            // At Time.time 10 with a duration of 3, IsExploding stays true until 13.
            _explosionEndTime = Time.time + _duration;

            if (_explosionEffect != null)
            {
                _explosionEffect.Play();
            }

            if (!string.IsNullOrEmpty(_explosionSound))
            {
                Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_explosionSound, transform.position, true));
            }

            ApplyForcesWithinRange();
        }

        private void ApplyForcesWithinRange()
        {
            var position = transform.position;
            // Sets keep a rigidbody with several colliders, or an object hit through several
            // colliders, to a single message.
            var rigidbodies = new HashSet<Rigidbody>();
            var ignitables = new HashSet<IIgnitable>();

            foreach (var collider in Physics.OverlapSphere(position, _range))
            {
                var rigidbody = collider.attachedRigidbody;
                if (rigidbody != null && rigidbodies.Add(rigidbody))
                {
                    Messenger.Broadcast(new MessengerEventApplyExplosionForce(rigidbody, _explosionForce, position, _range, _upwardsModifier, _forceMode));
                }

                // Looked up on the collider's own GameObject only, so an ignitable needs a
                // collider on that same object to be reached.
                var ignitable = collider.GetComponent<IIgnitable>();
                if (ignitable != null && ignitables.Add(ignitable))
                {
                    Messenger.Broadcast(new MessengerEventApplyIgnitableForce(ignitable, _ignitionForce));
                }
            }
        }
    }
}
