/*
 * Builds the inventory UI as the inventory manager announces items. Each added item is first
 * filtered by whether this page is the default or the workshop page. A slot button is then cloned
 * into the grid mapped to the item's entity type id. After each add or unlock, each tab is shown
 * only if its grid has an active child, and a fallback message is shown while no buttons exist.
 * Clicking a slot broadcasts a spawn-tool message unless the item is locked for the player.
 */
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FireworksMania.UI.Inventory
{
    public class InventoryPageManager : MonoBehaviour
    {
        [Serializable]
        public struct EntityTypeGridCombi
        {
            public EntityDefinitionType EntityType;
            public TabButton TabButton;
            public GridLayoutGroup Container;
        }

        public enum InventoryTypes
        {
            Default,
            Workshop
        }

        [Header("General")]
        [SerializeField] private InventoryTypes _inventoryType;
        [SerializeField] private GameObject _fallbackMessageContainer;

        [Header("Inventory Grids")]
        [SerializeField] private EntityTypeGridCombi[] _entityTypeGridCombinations;
        private Dictionary<string, GridLayoutGroup> _entityTypeGridCombiDictionary;

        [Space]
        [Header("UI Prefabs")]
        [SerializeField][FormerlySerializedAs("InventoryItemSlotPrefab")] private InventoryItemSlotButton _inventoryItemSlotPrefab;

        private void Awake()
        {
            // Keyed by entity type id. ToDictionary throws if two combinations share a type, so
            // each type may map to only one grid.
            _entityTypeGridCombiDictionary = _entityTypeGridCombinations.ToDictionary(x => x.EntityType.Id, x => x.Container);
            InventoryManager.OnItemAdded += OnInventoryItemAdded;
            InventoryManager.OnItemUnlocked += OnItemUnlocked;
        }

        void Start()
        {
            UpdateTabVisibility();
        }

        private void OnDestroy()
        {
            InventoryManager.OnItemAdded -= OnInventoryItemAdded;
            InventoryManager.OnItemUnlocked -= OnItemUnlocked;
        }

        private void OnItemUnlocked(BaseInventoryEntityDefinition item)
        {
            // Only items that have a button on this page are refreshed; unlocks for items shown on
            // the other page are ignored here.
            if(_inventoryButtons.TryGetValue(item.Id, out var inventoryItemSlotButton))
            {
                inventoryItemSlotButton.UpdateUI();
                UpdateTabVisibility();
            }
        }

        private void OnInventoryItemAdded(BaseInventoryEntityDefinition item, bool isModEntity)
        {
            // Default pages take only non-mod items and workshop pages only mod items. For
            // example, a mod item reaching a Default page returns here.
            if(((!isModEntity && _inventoryType == InventoryTypes.Workshop) ||
                (isModEntity && _inventoryType == InventoryTypes.Default)))
            {
                return;
            }

            // An item whose type has no mapped grid is logged and skipped, and never enters the
            // button map.
            if (_entityTypeGridCombiDictionary.TryGetValue(item.EntityDefinitionType.Id, out var container))
            {
                PopulateGrid(item, container);
                UpdateTabVisibility();
            }
            else
            {
                Debug.LogWarning($"Unable to find inventory container for '{item.Id}' with type '{item?.EntityDefinitionType}' (InstanceId: '{item?.EntityDefinitionType.GetInstanceID()}')", item);
            }
        }

        /// <summary>
        /// Maps item id to its slot button. The Add in PopulateGrid throws if the same id is
        /// announced twice to this page.
        /// </summary>
        private Dictionary<string, InventoryItemSlotButton> _inventoryButtons = new Dictionary<string, InventoryItemSlotButton>();

        private void PopulateGrid(BaseInventoryEntityDefinition item, GridLayoutGroup grid)
        {
            var cloned = Instantiate(_inventoryItemSlotPrefab, grid.transform);
            cloned.Item = item;
            cloned.Clicked += OnInventoryButtonClicked;
            cloned.UpdateUI();

            _inventoryButtons.Add(item.Id, cloned);
        }

        private void UpdateTabVisibility()
        {
            foreach(var combi in _entityTypeGridCombinations)
            {
                var isContainerPopulated = false;

                // Checks activeSelf, so slots that hid themselves in UpdateUI do not keep a tab
                // visible.
                foreach(Transform child in combi.Container.transform)
                {
                    if(child.gameObject.activeSelf)
                    {
                        isContainerPopulated = true;
                        break;
                    }
                }

                combi.TabButton.gameObject.SetActive(isContainerPopulated);
            }

            if (_fallbackMessageContainer != null)
            {
                // Counts every created button, including hidden ones, so the fallback can stay off
                // while all tabs are hidden.
                _fallbackMessageContainer.SetActive(!_inventoryButtons.Keys.Any());
            }
        }

        private void OnInventoryButtonClicked(BaseInventoryEntityDefinition item)
        {
            // Uses the same lock rule as the slot's UpdateUI, so clicks on locked placeholders do
            // nothing.
            if(InventoryManager.Instance.GetLockedEntityDefinition(item.Id) == null ||
                InventoryManager.Instance.IsUnlockedByPlayer(item.Id))
            {
                Messenger.Broadcast(new MessengerEventSpawnToolActivate(item));
            }
        }
    }
}
