/*
 * Controls a flashlight's light and its switch model: TurnOn and TurnOff toggle the Light, slide
 * the switch along local x over 0.07 s and broadcast a switch sound. The on/off state is read
 * straight from Light.enabled.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class Flashlight : MonoBehaviour
    {
        [SerializeField]
        private Light _light;
        [SerializeField, SoundGroup]
        private string _switchOnSound;
        [SerializeField, SoundGroup]
        private string _switchOffSound;
        [SerializeField]
        private Transform _switch;

        private float _switchOnLocalPositionX = 0.0058f;
        private Vector3 _switchOffLocalPosition;
        public bool IsTurnedOn { get => _light.enabled; }

        private void Start()
        {
            if (_light == null)
            {
                Debug.LogError("Missing light in flashlight - it doesn't work like that!", this);
            }

            if (_switch == null)
            {
                Debug.LogError("Missing flashlight switch in flashlight - it doesn't work without!", this);
            }

            // The light starts off, and the switch's authored local position is stored as the off
            // position.
            _light.enabled = false;
            _switchOffLocalPosition = _switch.localPosition;
        }

        public void TurnOn()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_switchOnSound, transform.position, false));
            // Only x is tweened, to a fixed 0.0058.
            _switch.DOLocalMoveX(_switchOnLocalPositionX, 0.07f);
            _light.enabled = true;
        }

        public void TurnOff(bool playSound)
        {
            if (playSound)
            {
                Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_switchOffSound, transform.position, false));
            }

            _switch.DOLocalMoveX(_switchOffLocalPosition.x, 0.07f);
            _light.enabled = false;
        }

        private void OnDisable()
        {
            // Deactivating the flashlight turns it off silently, so it is off when enabled again.
            TurnOff(false);
        }
    }
}
