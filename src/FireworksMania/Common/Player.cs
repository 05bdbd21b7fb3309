/*
 * Player component that stays inert until a map load finishes. Awake disables the camera and the
 * input manager's GameObject, then subscribes to MessengerEventLoadSceneCompleted. That handler
 * turns both back on, reads the spawn pose from a PlayerSpawnLocation and moves the first-person
 * controller there. Start records the current position as the spawn point and broadcasts the audio
 * listener for registration. OnDestroy broadcasts null so the registration is cleared.
 * RespawnAtStartPosition is also called by ObjectCatcher.
 */
using FireworksMania.Core.Common;
using FireworksMania.Input;
using FireworksMania.Core.Messaging;

using FireworksMania.Core;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using Messenger = FireworksMania.Core.Messaging.Messenger;

namespace FireworksMania.Common
{
	public class Player : MonoBehaviour
    {
        /// <summary>
        /// Spawn pose reused by every respawn. Start first sets the position from wherever the
        /// prefab was placed. The pose found at PlayerSpawnLocation replaces it when the load
        /// completes.
        /// </summary>
        private Vector3 _initialSpawnPosition;
        private Quaternion _initialSpawnLocalRotation;

        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private AudioListener _audioListener;

        void Awake()
        {
            // The camera and input stay off while the rest of the map finishes loading, so the
            // player cannot look or act mid-load.
            _camera.enabled = false;
            InputManager.Instance.gameObject.SetActive(false);

            Messenger.AddListener<MessengerEventLoadSceneCompleted>(Player_LoadSceneCompleted);
        }

        private void Player_LoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
        {
            _camera.enabled = true;
            InputManager.Instance.gameObject.SetActive(true);

            var spawnLocation = GameObject.FindObjectOfType<PlayerSpawnLocation>();

            // Without a spawn location the player is not moved. Respawns then use the position
            // Start recorded.
            if (spawnLocation != null)
            {
                _initialSpawnPosition = spawnLocation.transform.position;
                // Copies localRotation, not world rotation. The two differ only when the spawn
                // location has a rotated parent.
                _initialSpawnLocalRotation = spawnLocation.transform.localRotation;
                // Moves the player at once, so they begin the map at the spawn location rather
                // than at the prefab's position.
                RespawnAtStartPosition();
            }
            else
            {
                Debug.LogWarning($"No '{nameof(PlayerSpawnLocation)}' found, so spawning player at default position");
            }
        }

        void Start()
        {
            _initialSpawnPosition = transform.position;
            // Announces this listener to whichever component handles
            // MessengerEventRegisterAudioListener.
            Messenger.Broadcast(new MessengerEventRegisterAudioListener(_audioListener));
        }

        void OnDestroy()
        {
            // Broadcasting null tells the receiver that this listener is gone.
            Messenger.Broadcast(new MessengerEventRegisterAudioListener(null));
        }

        // Beware: This function is also used by ObjectCatcher.cs !
        public void RespawnAtStartPosition()
        {
            // If there is no FirstPersonController on this GameObject, the respawn silently does
            // nothing.
            var firstPersonController = GetComponent<FirstPersonController>();
            if (firstPersonController != null)
            {
                firstPersonController.ResetMovement(_initialSpawnPosition, _initialSpawnLocalRotation);
            }
        }

        /// <summary>
        /// Exposes the serialized camera read-only.
        /// </summary>
        public Camera Camera
        {
            get { return _camera; }
        }
    }
}
