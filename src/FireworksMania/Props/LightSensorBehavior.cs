/*
 * Turns a set of light objects on when any collider enters its trigger and turns them off after a
 * timeout with no new entries. Each switch broadcasts a sound message at the object's position.
 * Every entry resets a millisecond countdown that Update runs down using frame time.
 */
using DarkTonic.MasterAudio;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Props
{
    public class LightSensorBehavior : MonoBehaviour
    {
        [SerializeField]
        private float _timeOutInMilliseconds = 15000f;
        private float _currentTimeToTurnOff;

        [SerializeField, SoundGroup]
        private string _turnOnSound;
        [SerializeField, SoundGroup]
        private string _turnOffSound;

        [SerializeField]
        private GameObject[] _lights;
        private bool _isLightTurnedOn;

        private void Start()
        {
            if (_lights == null || _lights.Length == 0)
            {
                Debug.LogError("Missing lights", this);
            }

            // Start forces the lights off silently, because SetLightState on its own sends no
            // sound message.
            SetLightState(false);
        }

        private void Update()
        {
            if (_currentTimeToTurnOff > 0f)
            {
                // Frame seconds are scaled by 1000 to match the millisecond timeout, so at 60 fps
                // each frame removes about 16.7.
                _currentTimeToTurnOff = Mathf.Clamp(_currentTimeToTurnOff - Time.deltaTime * 1000f, 0f, _timeOutInMilliseconds);
            }
            else
            {
                if (_isLightTurnedOn)
                {
                    TurnOffLights();
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_isLightTurnedOn)
            {
                TurnOnLights();
            }

            // Entering while already lit only restarts the countdown, so the lights stay on while
            // objects keep entering within 15 seconds by default.
            _currentTimeToTurnOff = _timeOutInMilliseconds;
        }

        private void TurnOffLights()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_turnOffSound, transform.position, false));
            SetLightState(false);
        }

        private void TurnOnLights()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_turnOnSound, transform.position, false));
            SetLightState(true);
        }

        private void SetLightState(bool turnedOn)
        {
            foreach (var light in _lights)
            {
                light.SetActive(turnedOn);
            }
            _isLightTurnedOn = turnedOn;
        }
    }
}
