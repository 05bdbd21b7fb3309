/*
 * Broadcasts a play-sound message for the configured sound group whenever a collision's relative
 * speed reaches _minimumImpactSpeed. PlaySingleImpactSound can also be called directly.
 */
using DarkTonic.MasterAudio;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    public class PlaySoundOnImpactBehavior : MonoBehaviour
    {
        [SerializeField, SoundGroup]
        private string _impactSound;
        [SerializeField, Tooltip("Impacts slower than this (m/s) make no sound")]
        private float _minimumImpactSpeed = 1f;

        private void Start()
        {
            // Only logs; PlaySingleImpactSound then skips the missing sound silently.
            if (string.IsNullOrEmpty(_impactSound))
            {
                Debug.LogError("Missing impact sound", this);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            // With the default of 1 m/s, a touch at 0.5 makes no sound and a hit at 1 does.
            if (collision.relativeVelocity.magnitude >= _minimumImpactSpeed)
            {
                PlaySingleImpactSound();
            }
        }

        public void PlaySingleImpactSound()
        {
            if (string.IsNullOrEmpty(_impactSound))
            {
                return;
            }

            // The message carries this transform rather than a fixed position.
            Messenger.Broadcast(new MessengerEventPlaySound(_impactSound, transform));
        }
    }
}
