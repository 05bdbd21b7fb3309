/*
 * Routes game sound messages to MasterAudio. Start subscribes handlers on both the legacy
 * string-keyed messenger and the typed Core.Messaging messenger, marking the typed events as
 * permanent there. Each legacy handler converts its message to the typed form and calls the same
 * method as the typed path. The component also tracks the current AudioListener: it starts with
 * the fallback, switches to a listener carried by a register message, and returns to the fallback
 * when that message carries null. Distance-based delays use the speed of sound from the source to
 * the current listener, and after OnApplicationQuit every handler returns early.
 */
using System;
using DarkTonic.MasterAudio;
using FireworksMania.Assets.FireworksMania.Scripts.Common;
using FireworksMania.Core.Messaging;
using QFSW.QC;
using UnityEngine;
using Messenger = FireworksMania.Core.Common.Messenger;
using MessengerEventPlaySound = FireworksMania.Core.Common.MessengerEventPlaySound;
using MessengerEventPlaySoundAtVector3 = FireworksMania.Core.Common.MessengerEventPlaySoundAtVector3;
using MessengerEventStopSound = FireworksMania.Core.Common.MessengerEventStopSound;

namespace FireworksMania.Common
{
    public class MasterAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned in the inspector; without it, Start returns before subscribing and no
        /// sound messages are handled.
        /// </summary>
        [SerializeField] private AudioListener _fallBackAudioListener;
        private AudioListener _currentAudioListener;
        /// <summary>
        /// Set by OnApplicationQuit; once true, every message handler returns without touching
        /// MasterAudio or the listeners.
        /// </summary>
        private bool _isApplicationQuitting;

        private void Start()
        {
            if (_fallBackAudioListener == null)
            {
                Debug.LogError("Missing FallBackAudioListener missing on MasterAudioManager - this is not going to work", this);
                return;
            }

            // Starting with the fallback gives distance delays and PlaySoundAtPlayer a listener
            // position before any listener has registered.
            _currentAudioListener = _fallBackAudioListener;

            // Common.Messenger (legacy)
            Messenger.AddListener<MessengerEventPlaySound>("PlaySound", PlaySoundLegacy);
            Messenger.AddListener<MessengerEventPlaySoundAtVector3>("PlaySoundAtVector3", PlaySoundAtVector3Legacy);
            Messenger.AddListener<MessengerEventStopSound>("StopSound", StopSoundLegacy);

            // Core.Messaging.Messenger
            Core.Messaging.Messenger.MarkAsPermanent<Core.Messaging.MessengerEventPlaySound>();
            Core.Messaging.Messenger.MarkAsPermanent<Core.Messaging.MessengerEventPlaySoundAtVector3>();
            Core.Messaging.Messenger.MarkAsPermanent<Core.Messaging.MessengerEventStopSound>();
            Core.Messaging.Messenger.MarkAsPermanent<MessengerEventRegisterAudioListener>();

            // The typed handlers are the only code that calls MasterAudio; the legacy handlers
            // convert their messages and forward them here.
            Core.Messaging.Messenger.AddListener<Core.Messaging.MessengerEventPlaySound>(PlaySound);
            Core.Messaging.Messenger.AddListener<Core.Messaging.MessengerEventPlaySoundAtVector3>(PlaySoundAtVector3);
            Core.Messaging.Messenger.AddListener<Core.Messaging.MessengerEventStopSound>(StopSound);
            Core.Messaging.Messenger.AddListener<MessengerEventRegisterAudioListener>(RegisterActiveAudioListener);
        }

        private void RegisterActiveAudioListener(MessengerEventRegisterAudioListener arg)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            // A non-null listener replaces the current one, and the fallback is disabled so it is
            // not enabled alongside the new one. Only the fallback is toggled here; a listener
            // registered earlier is left as it is.
            if (arg.AudioListener != null)
            {
                _currentAudioListener = arg.AudioListener;
                _fallBackAudioListener.enabled = false;

                MasterAudio.AudioListenerChanged(_currentAudioListener);

                return;
            }

            // A null listener restores the fallback, re-enables it and tells MasterAudio to use it
            // again.
            _currentAudioListener = _fallBackAudioListener;
            _fallBackAudioListener.enabled = true;
            MasterAudio.AudioListenerChanged(_fallBackAudioListener);
        }

        #region PlaySoundAtVector3
        [Obsolete]
        private void PlaySoundAtVector3Legacy(MessengerEventPlaySoundAtVector3 message)
        {
            PlaySoundAtVector3(new Core.Messaging.MessengerEventPlaySoundAtVector3(
                message.SoundGroupName,
                message.SourcePosition,
                message.DelayBasedOnDistanceToListener));
        }
        private void PlaySoundAtVector3(Core.Messaging.MessengerEventPlaySoundAtVector3 message)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            float delayInSeconds = 0f;
            // The delay equals distance divided by 343 m/s; for example, a source 686 m from the
            // listener plays after 2 s.
            if (message.DelayBasedOnDistanceToListener)
            {
                delayInSeconds = CalculateDelayInSeconds(message.SourcePosition,
                    _currentAudioListener.transform.position);
            }

            // Plays at a fixed point at volume 1, with the computed delay (0 when no distance
            // delay was requested).
            MasterAudio.PlaySound3DAtVector3AndForget(message.SoundGroupName, message.SourcePosition, 1f, null, delayInSeconds);
        }

        private void PlaySoundAtPlayer(
            [GameSoundName]
            string gameSoundName)
        {
            // Plays at the current listener's position with no delay, so the sound is heard as if
            // at the player.
            MasterAudio.PlaySound3DAtVector3AndForget(gameSoundName, _currentAudioListener.transform.position);
        }

        private void ListPossibleSounds()
        {
            // Writes every MasterAudio group name to the Quantum Console, one line per group.
            foreach (var soundGroup in MasterAudio.Instance.GroupNames)
            {
                QuantumConsole.Instance.LogToConsole(soundGroup);
            }
        }
        #endregion

        #region PlaySound
        [Obsolete]
        private void PlaySoundLegacy(MessengerEventPlaySound message)
        {
            PlaySound(new Core.Messaging.MessengerEventPlaySound(message.SoundGroupName, message.SourceTransform, message.DelayBasedOnDistanceToListener, message.FollowTransform));
        }

        private void PlaySound(Core.Messaging.MessengerEventPlaySound message)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            float delayInSeconds = 0f;
            if (message.DelayBasedOnDistanceToListener)
            {
                // The source position is sampled once, when the message is handled; later movement
                // does not change the delay.
                delayInSeconds = CalculateDelayInSeconds(message.SourceTransform.position, _currentAudioListener.transform.position);
            }

            // FollowTransform keeps the sound attached as the transform moves; otherwise the sound
            // plays at the transform.
            if (message.FollowTransform)
            {
                MasterAudio.PlaySound3DFollowTransformAndForget(message.SoundGroupName, message.SourceTransform, 1f, null, delayInSeconds);
            }
            else
            {
                MasterAudio.PlaySound3DAtTransformAndForget(message.SoundGroupName, message.SourceTransform, 1f, null, delayInSeconds);
            }
        }

        private float CalculateDelayInSeconds(Vector3 sourcePosition, Vector3 listenerPosition)
        {
            // For example, 1029 m / 343 m/s = 3 s.
            float speedOfSound = 343; // m/s
            return Vector3.Distance(sourcePosition, listenerPosition) / speedOfSound;
        }
        #endregion

        #region StopSound
        [Obsolete]
        private void StopSoundLegacy(MessengerEventStopSound message)
        {
            StopSound(new Core.Messaging.MessengerEventStopSound(message.SoundGroupName,message.SourceTransform));
        }

        private void StopSound(Core.Messaging.MessengerEventStopSound message)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            // Stops only the named group's sounds that belong to this transform, leaving the same
            // group elsewhere playing.
            MasterAudio.StopSoundGroupOfTransform(message.SourceTransform, message.SoundGroupName);
        }
        #endregion

        private void OnApplicationQuit()
        {
            // Unity calls this before objects are torn down on quit, so handlers invoked during
            // teardown see the flag and skip MasterAudio.
            _isApplicationQuitting = true;
        }
    }
}
