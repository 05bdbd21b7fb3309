/*
 * Drives a torch that, while turned on, tweens itself onto an ignitable target and ignites it a
 * little on every frame. SetTarget resolves the IIgnitable on a transform. TurnOn starts the
 * effect and sounds, and TurnOff stops them and tweens the torch back to the rest position
 * recorded in Start. Disabling the component turns the torch off.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.ScriptableObjects;
using FireworksMania.UI;
using UnityEngine;

namespace FireworksMania.Interactions.Tools {
    public class TorchTool : MonoBehaviour {
        [Header("TorchTool Settings")]
        [SerializeField]
        private float _ignitionForcePerSecond = 100f;

        /// <summary>
        /// The largest distance between the ignition point and the target's ignite position at
        /// which the torch still moves and ignites.
        /// </summary>
        private float _torchMaxMoveDistance = 5f;

        [Header("Sounds")]
        [SerializeField]
        [SoundGroup]
        private string _torchBeginSound;

        [SerializeField]
        [SoundGroup]
        private string _torchOnSound;

        [SerializeField]
        [SoundGroup]
        private string _torchEndSound;

        [Header("Effects")]
        [SerializeField]
        private ParticleSystem _torchEffect;

        [SerializeField]
        private Transform _torchIgnitionPoint;

        private Vector3 _initialLocalPosition;
        private IIgnitable _currentTarget;

        private void Start() {
            if (_torchEffect == null) {
                Debug.LogError("Missing Torch Effect on TorchTool", this);
            }

            if (_torchIgnitionPoint == null) {
                Debug.LogError("Missing Torch Ignition Point on TorchTool", this);
            }
            
            _torchEffect.Stop();

            // The rest position the torch returns to when it has no usable target or is turned
            // off.
            _initialLocalPosition = transform.localPosition;
        }

        public void TurnOn() {
            Messenger.Broadcast(new MessengerEventPlaySound(_torchBeginSound, transform, false, true));
            _torchEffect.Play();

            Messenger.Broadcast(new MessengerEventPlaySound(_torchOnSound, transform, false, true));
            IsTurnedOn = true;
        }
        
        public void TurnOff() {
            // The sounds, the effect and the return tween run only if the torch was on; the flag
            // is cleared either way.
            if (IsTurnedOn) {
                Messenger.Broadcast(new MessengerEventStopSound(_torchOnSound, transform));
                _torchEffect.Stop();

                transform.DOLocalMove(_initialLocalPosition, 0.1f);

                Messenger.Broadcast(new MessengerEventPlaySound(_torchEndSound, transform, false, false));
            }
            IsTurnedOn = false;
        }

        public void SetTarget(Transform target) {
            if (target != null) {
                // Null when the transform has no IIgnitable component, which Update treats as
                // having no target.
                _currentTarget = target.GetComponent<IIgnitable>();
            }
            else {
                _currentTarget = null;
            }
        }
        
        private void Update() {
            if (IsTurnedOn) {
                if (_currentTarget != null && _currentTarget.Enabled) {
                    var distance = Vector3.Distance(_torchIgnitionPoint.position, _currentTarget.IgnitePositionTransform.position);
                    // Out of range, the torch neither moves nor ignites and stays where it is.
                    // Ignition is 100 × deltaTime per frame, about 1.67 at 60 fps, which adds up
                    // to 100 per second.
                    if (distance <= _torchMaxMoveDistance) {
                        // The offset keeps the torch body in place relative to its ignition point:
                        // if the point sits 0.5 along +z from the torch origin and the ignite
                        // position is (3,0,4), the torch moves to (3,0,3.5).
                        var offset = transform.position - _torchIgnitionPoint.position;
                        var targetPosition = _currentTarget.IgnitePositionTransform.position + offset;

                        // Move the torch so the ignition point reaches the target
                        transform.DOMove(targetPosition, 0.1f);

                        // Apply ignition
                        _currentTarget.Ignite(_ignitionForcePerSecond * Time.deltaTime);
                    }
                } else {
                    // Without a usable target the torch eases back to its rest position.
                    transform.DOLocalMove(_initialLocalPosition, 0.1f);
                }
            }
        }

        private void OnDisable() {
            // Turning off on disable stops the looping sound and the effect.
            TurnOff();
        }

        public bool IsTurnedOn { get; private set; }
    }
}
