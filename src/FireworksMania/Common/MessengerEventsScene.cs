/*
 * Message payload carrying an AudioListener to register. Player sends its own listener in Start
 * and sends null when it is destroyed.
 */
using UnityEngine;

namespace FireworksMania.Common
{
	internal class MessengerEventRegisterAudioListener
    {
        public MessengerEventRegisterAudioListener(AudioListener audioListener)
        {
            AudioListener = audioListener;
        }

        public AudioListener AudioListener { get; }
    }
}
