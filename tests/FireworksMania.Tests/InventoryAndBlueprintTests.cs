/*
 * Inventory tests build the entity database, the inventory manager and inventory pages from
 * scratch. They check which grids, tabs and fallback messages show, how queued mod items are
 * added, how item unlockers reveal locked items, and how the database finds and adds definitions.
 * Item and Database also make the assets the blueprint tests use, and the tests create the
 * inventory before its pages. A page pairs each entity type with a tab and a grid in the order
 * given, so index i of Grids and Tabs belongs to the i-th type passed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Doozy.Engine.UI;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.Interactions;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using FireworksMania.UI.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;
using static FireworksMania.UI.Inventory.InventoryPageManager;

namespace FireworksMania.Tests
{
    public partial class InventoryAndBlueprintTests : GameTest
    {
        /// <summary>
        /// Entity types shared by every test here; Fireworks() in the blueprint part uses
        /// _fireworks as well.
        /// </summary>
        private readonly EntityDefinitionType _fireworks = Asset<EntityDefinitionType>(("_id", "fireworks"));
        private readonly EntityDefinitionType _props = Asset<EntityDefinitionType>(("_id", "props"));

        /// <summary>
        /// The default page gets a "cakes" type with no items, so its tab and grid stay hidden
        /// while fireworks and props get one slot each, and only the fireworks grid is shown. The
        /// workshop page shows its fallback message and hides its tab until queued mod items
        /// arrive, and those are added one per frame.
        /// </summary>
        [Fact]
        public void InventoryFillsTheGridsWithGameItemsAndQueuedModItemsOneAFrame()
        {
            var db = Database(new[] { Item("rocket", _fireworks), Item("crate", _props) });
            Inventory(db);
            var game = Page(InventoryTypes.Default, Asset<EntityDefinitionType>(("_id", "cakes")), _fireworks, _props);
            var workshop = Page(InventoryTypes.Workshop, _fireworks);
            // Two frames let the pages fill before they are read.
            Engine.RunFrames(2);

            Assert.Equal(new[] { 0, 1, 1 }, game.Grids.Select(g => g.transform.childCount));
            Assert.Equal(new[] { false, true, true }, game.Tabs.Select(t => t.activeSelf));
            Assert.Equal(new[] { false, true, false }, game.Grids.Select(g => g.activeSelf));
            Assert.Equal((false, true, false), (game.Fallback.activeSelf, workshop.Fallback.activeSelf, workshop.Tabs[0].activeSelf));

            InventoryManager.AddItemToQueue(Item("mod1", _fireworks));
            InventoryManager.AddItemToQueue(Item("mod2", _fireworks));
            // A second InventoryManager is created while items are still queued; the workshop grid
            // must still end with exactly the two mod slots.
            Add<InventoryManager>(new GameObject("Duplicate"), ("_entityDefinitionDatabase", db)).enabled = false;
            Engine.RunFrames(1);
            // One frame in, only mod1 has been added.
            Assert.Equal(1, workshop.Grids[0].transform.childCount);
            Engine.RunFrames(1);
            Assert.Equal(new[] { "mod1 name", "mod2 name" }, workshop.Grids[0].GetComponentsInChildren<InventoryItemSlotButton>().Select(Label));
            // Mod items stay out of the default page, and the workshop tab replaces the fallback
            // once it has an item.
            Assert.Equal((1, true, false), (game.Grids[1].transform.childCount, workshop.Tabs[0].activeSelf, workshop.Fallback.activeSelf));
            // Queued items are also added to the database.
            Assert.NotNull(db.GetEntityDefinition("mod2"));
        }

        /// <summary>
        /// gold is the locked item. When showWhenLocked is true its slot and tab show with the lock
        /// and a "Locked!" label; otherwise both stay hidden. Walking into the unlocker reveals the
        /// item, shows the popup, hides the glow, plays the burst and removes the unlocker. Only a
        /// permanent unlock is written to UnlockedItems.json and survives an engine reset.
        /// </summary>
        [Theory]
        [InlineData(UnlockTypes.Permanent, true, "gold name is yours forever")]
        [InlineData(UnlockTypes.Temporarily, false, "gold name is yours today")]
        public void WalkingIntoAnUnlockerUnlocksALockedOrHiddenItemForeverOrForNow(UnlockTypes type, bool showWhenLocked, string text)
        {
            var gold = Item("gold", _props);
            var permanent = type == UnlockTypes.Permanent;
            Inventory(Database(new[] { Item("rocket", _fireworks), gold }, "gold", showWhenLocked));
            var page = Page(InventoryTypes.Default, _fireworks, _props);
            var unlocker = Unlocker(gold, type);
            var player = Player();
            var spawnTool = Listen<MessengerEventSpawnToolActivate>();
            Engine.RunFrames(2);
            var slot = Slot(page.Grids[1]);
            var locked = Inspector.Get<GameObject>(slot, "_lockedVisual");
            Assert.Equal((showWhenLocked, showWhenLocked, showWhenLocked), (slot.gameObject.activeSelf, page.Tabs[1].activeSelf, locked.activeSelf));
            if (showWhenLocked) Assert.Equal("Locked!", Label(slot));
            slot.OnClick();
            Slot(page.Grids[0]).OnClick();
            // Only the rocket click reached the spawn tool; the click on the locked gold slot sent
            // nothing.
            Assert.Equal(new[] { "rocket" }, spawnTool.Select(ItemId));

            // Moving the player onto the unlocker's trigger collider unlocks the item by the next
            // frame.
            player.transform.position = unlocker.transform.position;
            Engine.RunFrames(1);
            Assert.Equal((true, true, false, "gold name"), (slot.gameObject.activeSelf, page.Tabs[1].activeSelf, locked.activeSelf, Label(slot)));
            slot.OnClick();
            Assert.Equal(new[] { "rocket", "gold" }, spawnTool.Select(ItemId));
            var popup = Object.FindObjectOfType<UIPopup>();
            Assert.True(popup.IsVisible);
            // The text is the matching localized string with {0} replaced by the item name, e.g.
            // "{0} is yours forever" becomes "gold name is yours forever".
            Assert.Equal(new[] { "New item!", text }, popup.Data.Labels.Select(l => l.GetComponent<TMP_Text>().text));
            Assert.False(unlocker.transform.GetChild(0).gameObject.activeSelf);
            Assert.True(unlocker.transform.GetChild(1).GetComponent<ParticleSystem>().isPlaying);
            // The burst lasts one second, and the unlocker must be gone within 2.
            Assert.True(Engine.RunUntil(() => unlocker == null, 2f));
            Assert.Equal(permanent, File.ReadAllText(Path.Combine(DataPath, "UnlockedItems.json")).Contains("\"gold\""));

            // After the reset a fresh inventory and unlocker show whether the unlock was kept: a
            // permanent one keeps gold unlocked and makes the new unlocker remove itself, a
            // temporary one does neither.
            Engine.Reset(DataPath);
            var inventory = Inventory(Database(new[] { gold }, "gold", true));
            unlocker = Unlocker(gold, type);
            Engine.RunFrames(2);
            Assert.Equal((permanent, permanent), (inventory.IsUnlockedByPlayer("gold"), unlocker == null));
        }

        /// <summary>
        /// A missing id returns null and logs an error. Adding an id that already exists is refused
        /// with a warning and the first definition is kept. Clear drops the run-time additions but
        /// keeps the entities the database was built with.
        /// </summary>
        [Fact]
        public void EntityDatabaseFindsByIdAddsAtRunTimeOnceAndClearDropsTheAdded()
        {
            var rocket = Item("rocket", _fireworks);
            var mod = Item("mod", _fireworks);
            var db = Database(new[] { rocket });
            Assert.Same(rocket, db.GetEntityDefinition("rocket"));
            Assert.Null(db.GetEntityDefinition("mod"));
            Assert.True(Logged("Unable to find BaseEntityMetadata with id 'mod'", LogType.Error));

            db.AddEntityDefinition(mod);
            db.AddEntityDefinition(Item("mod", _props));
            Assert.Same(mod, db.GetEntityDefinition("mod"));
            Assert.True(Logged("Unable to add 'mod'", LogType.Warning));
            db.Clear();
            Assert.Same(rocket, db.GetEntityDefinition("rocket"));
            Assert.Null(db.GetEntityDefinition("mod"));
        }

        /// <summary>
        /// The display name is id plus " name", e.g. "gold name"; a prefab is only passed where the
        /// item must be spawned, as in the blueprint tests.
        /// </summary>
        private static BaseInventoryEntityDefinition Item(string id, EntityDefinitionType type, GameObject prefab = null) =>
            Asset<BaseInventoryEntityDefinition>(("_id", id), ("_itemName", id + " name"), ("_entityDefinitionType", type), ("_prefabGameObject", prefab));

        /// <summary>
        /// Holds one locked entry for lockedId; show decides whether that item is visible while
        /// still locked.
        /// </summary>
        private static EntityDefinitionDatabase Database(IEnumerable<BaseEntityDefinition> items, string lockedId = null, bool show = false)
        {
            var locked = new LockedEntityDefinition();
            Inspector.Set(locked, "_entityId", lockedId);
            Inspector.Set(locked, "_showInInventoryWhenLocked", show);
            return Asset<EntityDefinitionDatabase>(("_entities", items.ToList()), ("_lockedEntities", new List<LockedEntityDefinition> { locked }));
        }

        /// <summary>
        /// Registers the unlock popup with a title and a text label, then builds the manager with
        /// the three localized strings it fills them from.
        /// </summary>
        private static InventoryManager Inventory(EntityDefinitionDatabase db)
        {
            var popup = Engine.CreatePrefab("ItemUnlockedPopup");
            var data = Add<UIPopup>(popup).Data;
            data.Labels.AddRange(new[] { Child("Title", popup.transform), Child("Text", popup.transform) });
            data.Labels.ForEach(l => l.AddComponent<TextMeshProUGUI>());
            UIPopupDatabase.Add("ItemUnlockedPopup", popup);
            var go = Build("Inventory");
            var inventory = Add<InventoryManager>(go, ("_entityDefinitionDatabase", db),
                ("_itemUnlockedTitleLocalizedString", new LocalizedString("New item!")),
                ("_itemUnlockedPermanentlyLocalizedString", new LocalizedString("{0} is yours forever")),
                ("_itemUnlockedTemporarilyLocalizedString", new LocalizedString("{0} is yours today")));
            go.SetActive(true);
            return inventory;
        }

        /// <summary>
        /// Builds one inventory page of the given type with a shared slot prefab, a tab and grid
        /// per entity type, a tab group over them and a NoItems fallback. It returns the grids, the
        /// tab objects and the fallback for the assertions.
        /// </summary>
        private static (GameObject[] Grids, GameObject[] Tabs, GameObject Fallback) Page(InventoryTypes type, params EntityDefinitionType[] types)
        {
            var slot = Engine.CreatePrefab("Slot");
            Add<InventoryItemSlotButton>(slot, ("_lockedLocalizedString", new LocalizedString("Locked!")), ("_itemIcon", Add<Image>(Child("Icon", slot.transform))),
                ("_lockedVisual", Child("Lock", slot.transform)), ("_nameLabel", Add<TextMeshProUGUI>(Child("Name", slot.transform))), ("_button", Add<UIButton>(slot)));
            var go = Build(type + "Inventory");
            var tabs = types.Select(t => Add<TabButton>(Child(t.Id + "Tab", go.transform), ("_highlightUI", Child("Highlight", go.transform)))).ToList();
            var grids = types.Select(t => Child(t.Id + "Grid", go.transform)).ToList();
            var fallback = Child("NoItems", go.transform);
            Add<InventoryPageManager>(go, ("_inventoryType", type), ("_fallbackMessageContainer", fallback), ("_inventoryItemSlotPrefab", slot.GetComponent<InventoryItemSlotButton>()),
                ("_entityTypeGridCombinations", types.Select((t, i) => new EntityTypeGridCombi { EntityType = t, TabButton = tabs[i], Container = grids[i].AddComponent<GridLayoutGroup>() }).ToArray()));
            Add<TabGroup>(go, ("_tabButtons", tabs), ("_tabPages", grids));
            go.SetActive(true);
            return (grids.ToArray(), tabs.Select(t => t.gameObject).ToArray(), fallback);
        }

        /// <summary>
        /// Includes inactive children, so a hidden locked slot is still found.
        /// </summary>
        private static InventoryItemSlotButton Slot(GameObject grid) => grid.GetComponentInChildren<InventoryItemSlotButton>(true);

        private static string Label(InventoryItemSlotButton slot) => Inspector.Get<TextMeshProUGUI>(slot, "_nameLabel").text;

        /// <summary>
        /// Child 0 holds the static glow and child 1 the one-second, non-looping pickup burst; the
        /// unlock test reads them by that index.
        /// </summary>
        private static GameObject Unlocker(BaseInventoryEntityDefinition item, UnlockTypes type)
        {
            var go = Build("Unlocker");
            Add<BoxCollider>(go, ("isTrigger", true));
            Add<ItemUnlocker>(go, ("_entityToUnlock", item), ("_unlockType", type), ("_staticEffect", Add<ParticleSystem>(Child("Glow", go.transform))),
                ("_pickupEffect", Add<ParticleSystem>(Child("Burst", go.transform), ("_loop", false), ("_duration", 1f))));
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// An InputManager is only created when none exists, so calling this after BlueprintPage
        /// does not add a second one.
        /// </summary>
        private static Player Player()
        {
            if (InputManager.Instance == null) new GameObject("InputManager").AddComponent<InputManager>();
            var go = Build("Player");
            go.transform.position = new Vector3(0f, 0f, 5f);
            Add<CharacterController>(go);
            var player = Add<Player>(go, ("_camera", Add<Camera>(go)));
            go.SetActive(true);
            return player;
        }

        private static string ItemId(object message) => ((MessengerEventSpawnToolActivate)message).Item.Id;
    }
}
