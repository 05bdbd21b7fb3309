/*
 * Singleton that builds the player's inventory from the entity definition database and tracks
 * which entities are unlocked, either permanently in a JSON file under the persistent data path or
 * only for the current session in memory. Awake loads the saved unlocks and subscribes to unlock
 * messages, Start adds every inventory definition to Items, and Update takes one item per frame
 * from a static queue filled through AddItemToQueue. An unlock message records the entity, writes
 * the file only for a new permanent unlock, then shows a localized popup, raises OnItemUnlocked
 * and sends an analytics event. Static actions tell listeners about additions, removals and
 * unlocks.
 */
using Cysharp.Threading.Tasks;
using Doozy.Engine.UI;
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Interactions;
using FireworksMania.Persistance;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UMod;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat;
using Application = UnityEngine.Application;

namespace FireworksMania.Inventory
{
    public class InventoryManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so AddItemToQueue works without an instance; Update consumes it and OnDestroy of
        /// the live instance empties it.
        /// </summary>
        private static readonly Queue<BaseInventoryEntityDefinition> InventoryItemQueue = new Queue<BaseInventoryEntityDefinition>();
        /// <summary>
        /// The bool is true for items that came through the queue and false for database items
        /// added in Start.
        /// </summary>
        public static Action<BaseInventoryEntityDefinition, bool> OnItemAdded;
        public static Action<BaseInventoryEntityDefinition> OnItemRemoved;
        public static Action<BaseInventoryEntityDefinition> OnItemUnlocked;

        [Header("General")]
        [SerializeField]
        private EntityDefinitionDatabase _entityDefinitionDatabase;

        [Header("Localization")]
        [SerializeField]
        private LocalizedString _itemUnlockedTitleLocalizedString;
        /// <summary>
        /// Latest translated text, kept current by the StringChanged handler registered in
        /// SetupLocalizedStrings.
        /// </summary>
        private string _itemUnlockedTitleText;
        [SerializeField]
        private LocalizedString _itemUnlockedPermanentlyLocalizedString;
        private string _itemUnlockedPermanentlyText;
        [SerializeField]
        private LocalizedString _itemUnlockedTemporarilyLocalizedString;
        private string _itemUnlockedTemporarilyText;

        [HideInInspector]
        public IDictionary<string, BaseInventoryEntityDefinition> Items = new Dictionary<string, BaseInventoryEntityDefinition>();
        /// <summary>
        /// Loaded from and saved to _unlockedItemDataFilePath.
        /// </summary>
        private PlayerProgressData _permanentUnlockedItems;
        private string _unlockedItemDataFilePath;
        /// <summary>
        /// Session-only unlocks, created empty in InitializeUnlockedItems and never written to
        /// disk.
        /// </summary>
        private PlayerProgressData _temporarilyUnlockedItems;
        private readonly IPersistenceService _persistenceService = new PersistenceService();

        private static InventoryManager _instance;
        public static InventoryManager Instance => _instance;

        public static void AddItemToQueue(BaseInventoryEntityDefinition item)
        {
            InventoryItemQueue.Enqueue(item);
        }

        private void Awake()
        {
            // A second instance destroys its own object and leaves the first in place; its
            // OnDestroy then returns early because it is not the instance.
            if (_instance != null && _instance != this)
            {
                GameObject.Destroy(this.gameObject);
                return;
            }

            _instance = this;

            if (_entityDefinitionDatabase == null)
            {
                Debug.LogError($"Missing reference to EntityDatabase - this will turn out bad! (Scene: {SceneLoadingManager.Instance.GetCurrentSceneName()})", this);
                // Without a database, setup stops here: no unlock data is loaded and no unlock
                // listener is added.
                return;
            }

            InitializeUnlockedItems();
            SetupLocalizedStrings();

            // Removed again in OnDestroy.
            Messenger.AddListener<MessengerEventUnlockEntity>(UnlockEntityId);
        }

        private void SetupLocalizedStrings()
        {
            // The Localization package calls these handlers with the loaded string and again on
            // locale changes, so the fields hold the current translation for ShowUnlockPopup.
            _itemUnlockedTitleLocalizedString.StringChanged += value => { _itemUnlockedTitleText = value; };
            _itemUnlockedTemporarilyLocalizedString.StringChanged += value => { _itemUnlockedTemporarilyText = value; };
            _itemUnlockedPermanentlyLocalizedString.StringChanged += value => { _itemUnlockedPermanentlyText = value; };
        }

        private void OnDestroy()
        {
            // Only the live instance removes the listener and clears the shared state.
            if (_instance != this)
            {
                return;
            }

            Messenger.RemoveListener<MessengerEventUnlockEntity>(UnlockEntityId);

            _entityDefinitionDatabase.Clear();
            // Emptying the static queue keeps items queued for this instance from being added by a
            // later one.
            InventoryItemQueue.Clear();
        }

        void Start()
        {
            InitializeInventory();
        }

        private void Update()
        {
            // NOTE: For now only the first item of the queue will be processed. There should never be more than one at a time.
            if (InventoryItemQueue.Any())
            {
                // The definition is registered in the database before it is added to Items with
                // isModEntity set to true.
                var item = InventoryItemQueue.Dequeue();

                EntityDefinitionDatabase.AddEntityDefinition(item);
                AddItem(item, true);
            }
        }

        private void InitializeUnlockedItems()
        {
            // The file is UnlockedItems.json inside Application.persistentDataPath.
            _unlockedItemDataFilePath = $"{Application.persistentDataPath}/UnlockedItems.json";

            _permanentUnlockedItems = _persistenceService.LoadFromFile<PlayerProgressData>(_unlockedItemDataFilePath);
            
            // When loading returns null, an empty record is created and written at once, so the
            // file exists afterwards.
            if (_permanentUnlockedItems == null)
            {
                _permanentUnlockedItems = new PlayerProgressData();
                SavePermanentUnlockedItemsFile();
            }

            _temporarilyUnlockedItems = new PlayerProgressData();
        }

        private void InitializeInventory()
        {
            IReadOnlyDictionary<string, BaseEntityDefinition> entityDefinitions = _entityDefinitionDatabase.Items;

            foreach (var definitionId in entityDefinitions.Keys)
            {
                // Only BaseInventoryEntityDefinition entries become items; other definitions in
                // the database are skipped.
                if (entityDefinitions[definitionId] is BaseInventoryEntityDefinition)
                {
                    AddItem(entityDefinitions[definitionId] as BaseInventoryEntityDefinition, false);
                }
            }
        }

        private void AddItem(BaseInventoryEntityDefinition item, bool isModEntity)
        {
            // Duplicate Ids are ignored and raise no OnItemAdded, so an Id already present is
            // never added twice.
            if(Items.ContainsKey(item.Id))
            {
                return;
            }

            Items.Add(item.Id, item);
            OnItemAdded?.Invoke(item, isModEntity);
        }

        public void RemoveItem(string id)
        {
            // The indexer throws KeyNotFoundException for an unknown id, before anything is
            // removed.
            var item = Items[id];
            Items.Remove(id);

            OnItemRemoved?.Invoke(item);
        }

        /// <summary>
        /// Records the unlock in the store that matches its type, then notifies only if the entity
        /// is in Items.
        /// </summary>
        private void UnlockEntityId(MessengerEventUnlockEntity args)
        {
            var data = new UnlockedItemData()
            {
                EntityId = args.EntityId,
                DatetimeUtc = DateTimeOffset.UtcNow,
                GameVersion = Application.version
            };
            

            switch (args.Type)
            {
                case UnlockTypes.Permanent:
                    // TryAdd returns false for an Id already recorded, so unlocking it again does
                    // not rewrite the file.
                    if(_permanentUnlockedItems.TryAdd(data))
                    {
                        SavePermanentUnlockedItemsFile();
                    }
                    break;
                case UnlockTypes.Temporarily:
                    // A repeated temporary unlock is ignored.
                    _temporarilyUnlockedItems.TryAdd(data);
                    break;
                // Any other type throws here, before any popup or event.
                default: throw new ArgumentOutOfRangeException($"Unknown '{nameof(MessengerEventUnlockEntity)}' = '{args.Type}'");
            }
            
            // The unlock stays recorded even when the entity is missing from Items; only the
            // popup, event and analytics are skipped.
            if (Items.TryGetValue(args.EntityId, out var item))
            {
                // Also runs when TryAdd returned false, so a repeated unlock still shows the
                // popup.
                ShowUnlockPopup(args.EntityId, args.Type);
                OnItemUnlocked?.Invoke(item);
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(
                    "item_unlocked",
                    new Dictionary<string, object> { { "entity_id", args.EntityId } }
                );
            }
            else
            {
                Debug.LogError($"Unable to find BaseEntity '{args.EntityId}' in Inventory to invoke OnItemUnlocked");
            }


        }

        /// <summary>
        /// Fills the ItemUnlockedPopup with the cached title, a message formatted with the item
        /// name by SmartFormat, and the item icon, then shows it through the popup manager.
        /// </summary>
        private void ShowUnlockPopup(string entityId, UnlockTypes unlockType)
        {
            UIPopup popup = UIPopupManager.GetPopup("ItemUnlockedPopup");
            BaseInventoryEntityDefinition item = Items[entityId];

            // Every type other than Permanent uses the temporary text.
            if (unlockType == UnlockTypes.Permanent)
            {
                popup.Data.SetLabelsTexts(
                    _itemUnlockedTitleText,
                    Smart.Format(_itemUnlockedPermanentlyText, item.ItemName)
                );
            }
            else
            {
                popup.Data.SetLabelsTexts(
                    _itemUnlockedTitleText,
                    Smart.Format(_itemUnlockedTemporarilyText, item.ItemName)
                );
            }
            
            popup.Data.SetImagesSprites(item.Icon);
            UIPopupManager.ShowPopup(popup, popup.AddToPopupQueue, false);
        }

        /// <summary>
        /// Checks whether a specific item has already been unlocked by the player
        /// </summary>
        public bool IsUnlockedByPlayer(string entityId)
        {
            // True if the Id is recorded in either store; permanent unlocks come from the file,
            // temporary ones only from this session.
            return _permanentUnlockedItems.IsUnlocked(entityId) || _temporarilyUnlockedItems.IsUnlocked(entityId);
        }

        public LockedEntityDefinition GetLockedEntityDefinition(string entityId)
        {
            // Returns the default value when no entry matches, and SingleOrDefault throws if more
            // than one entry has the Id.
            return _entityDefinitionDatabase.LockedEntityDefinitions.SingleOrDefault(x => x.EntityId == entityId);
        }

        private void SavePermanentUnlockedItemsFile()
        {
            _persistenceService.SaveToFile(_permanentUnlockedItems, _unlockedItemDataFilePath);
        }

        public EntityDefinitionDatabase EntityDefinitionDatabase => _entityDefinitionDatabase;

        [Serializable]
        private class PlayerProgressData
        {
            [JsonProperty("UnlockedItems")]
            private List<UnlockedItemData> _unlockedItemsAsList = new List<UnlockedItemData>();
            /// <summary>
            /// Private and without JsonProperty, so Json.NET leaves it out of the file; it is
            /// rebuilt from the list.
            /// </summary>
            private Dictionary<string, UnlockedItemData> _unlockedItemsAsDictionary;

            public bool IsUnlocked(string entityId)
            {
                return UnlockedItemsAsDictionary.ContainsKey(entityId);
            }

            /// <summary>
            /// Try to add unlock data to the collection.
            /// </summary>
            /// <returns>True if item wasn't unlocked before, False otherwise</returns>
            public bool TryAdd(UnlockedItemData unlockData)
            {
                if (UnlockedItemsAsDictionary.ContainsKey(unlockData.EntityId))
                {
                    return false;
                }

                UnlockedItemsAsDictionary.Add(unlockData.EntityId, unlockData);
                _unlockedItemsAsList.Add(unlockData);

                return true;
            }

            private Dictionary<string, UnlockedItemData> UnlockedItemsAsDictionary
            {
                get
                {
                    if (_unlockedItemsAsDictionary == null)
                    {
                        _unlockedItemsAsDictionary = _unlockedItemsAsList.ToDictionary(x => x.EntityId, x => x);
                    }

                    return _unlockedItemsAsDictionary;
                }
            }
        }

        [Serializable]
        private struct UnlockedItemData
        {
            /// <summary>
            /// <see cref="BaseEntityDefinition.Id"/>
            /// </summary>
            public string EntityId { get; set; }
            public DateTimeOffset DatetimeUtc { get; set; }
            public string GameVersion { get; set; }
        }
    }
}
