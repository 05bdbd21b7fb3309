/*
 * Pickup that unlocks one inventory entity when a Player collider enters its trigger. Awake starts
 * the idle particle effect and ties a cancellation token to this object's destruction. Start
 * removes the pickup at once if the entity is already unlocked. On the first player contact it
 * broadcasts an unlock message with the chosen unlock type, swaps the idle effect for the pickup
 * effect, waits until that effect has stopped playing and emitting, and then destroys itself.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Inventory;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.Interactions
{
    public class ItemUnlocker : MonoBehaviour, IHaveObjectInfo
    {
        [Header("Unlockable Item")]
        [SerializeField]
        private BaseInventoryEntityDefinition _entityToUnlock;
        [Header("Unlockable Settings")]
        [Tooltip("Defines if an item should only be unlocked for the current game session or if it should be permanent")]
        [SerializeField]
        private UnlockTypes _unlockType = UnlockTypes.Temporarily;
        [Header("Effects")]
        [SerializeField]
        private ParticleSystem _staticEffect;
        [SerializeField]
        private ParticleSystem _pickupEffect;

        private CancellationToken _token;
        /// <summary>
        /// Set on the first player contact, so repeated trigger calls during the wait send only one
        /// unlock message.
        /// </summary>
        private bool _hasBeenTriggered = false;

        public string Name => _entityToUnlock.ItemName;
        public GameObject GameObject => this.gameObject;

        private void Awake()
        {
            if (_entityToUnlock == null)
            {
                Debug.LogError($"Missing an {nameof(BaseInventoryEntityDefinition)} to unlock!");
            }

            _staticEffect.Play();
            _pickupEffect.Stop();

            // Destroying the object cancels the wait in OnTriggerEnter, so the await does not
            // resume on a destroyed component.
            _token = this.GetCancellationTokenOnDestroy();
        }

        private void Start()
        {
            // Checks both permanent and session unlocks, so a pickup that was already collected
            // does not appear again.
            if (InventoryManager.Instance.IsUnlockedByPlayer(_entityToUnlock.Id))
            {
                Destroy(this.gameObject);
            }
        }

        async UniTask OnTriggerEnter(Collider other)
        {
            if (_hasBeenTriggered)
                return;

            if (other.GetComponent<Player>() != null)
            {
                _hasBeenTriggered = true;

                Messenger.Broadcast(new MessengerEventUnlockEntity(_entityToUnlock.Id, _unlockType));
                _staticEffect.Stop(true);
                _staticEffect.gameObject.SetActive(false);
                _pickupEffect.Play();

                // Polls once per Update; if the object is destroyed first, the token cancels the
                // wait and the Destroy below is not reached.
                await UniTask.WaitWhile(() =>
                {
                    return _pickupEffect.isPlaying || _pickupEffect.isEmitting;
                }, PlayerLoopTiming.Update, _token);

                Destroy(this.gameObject);
            }
        }
    }
}
