/*
 * Blueprint tests save the spawned rockets as JSON under DataPath/Blueprints, load them back under
 * the FireworksManager and drive the blueprint page's popups. Each test calls Fireworks() first,
 * because it builds the rocket prefab kept in _rocket, the BlueprintManager with a one-item
 * database and the Town scene name that saves record. Spawn then places rockets turned 90 degrees
 * about y. Async work is pumped by the Run helpers, which advance engine frames until the UniTask
 * completes or 30 seconds pass. Pairs of calls issued back to back show that a save or load
 * started while another is running is ignored.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Cysharp.Threading.Tasks;
using Doozy.Engine.Progress;
using Doozy.Engine.UI;
using FireworksMania.Common;
using FireworksMania.Core.Persistence;
using FireworksMania.Input;
using FireworksMania.Persistance;
using FireworksMania.UI;
using FireworksMania.UI.Inventory;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace FireworksMania.Tests
{
    public partial class InventoryAndBlueprintTests
    {
        /// <summary>
        /// The two spawn positions used throughout; B is also where the screen test moves the
        /// rocket before its second save.
        /// </summary>
        private static readonly Vector3 A = new Vector3(1, 0, 2), B = new Vector3(-3, 0, 4);
        /// <summary>
        /// Set by Fireworks(); Spawn instantiates this prefab, so it is null until Fireworks() has
        /// run.
        /// </summary>
        private GameObject _rocket;
        private BlueprintManager Blueprints => FireworksManager.Instance.BlueprintManager;
        /// <summary>
        /// Expected file of a named blueprint, e.g. Saved("show") is DataPath/Blueprints/show.json.
        /// </summary>
        private string Saved(string name) => Path.Combine(DataPath, "Blueprints", name + ".json");

        /// <summary>
        /// Spawns two rockets and quick-saves, then moves one and destroys the other before
        /// quick-loading. The second save and the second load are each issued while the first is
        /// still running and must be ignored, so only one file and one begin/end pair per operation
        /// are expected. The loading view shows at progress 0.01 right after the load starts and
        /// hides at 1 when it ends.
        /// </summary>
        [Fact]
        public void QuickSaveAndLoadKeepEachEntityOnceWithMetadataBackupAndProgress()
        {
            var fireworks = Fireworks();
            var view = Add<UIView>(Build("View"));
            var progressor = Add<Progressor>(view.gameObject);
            Add<BlueprintLoadingUIManager>(view.gameObject, ("_progressor", progressor), ("_blueprintLoadingView", view),
                ("_longerLoadingMessageText", Add<TextMeshProUGUI>(Child("Longer", view.transform))));
            view.gameObject.SetActive(true);
            int begun = 0, ended = 0;
            // Static events: each counter rises once per operation that actually runs, and an
            // ignored call adds nothing.
            BlueprintManager.OnBeginProgress += () => begun++;
            BlueprintManager.OnEndProgress += () => ended++;
            var kept = Spawn(A);
            var gone = Spawn(B);
            Blueprints.QuickSave(default);
            Blueprints.SaveAsAsync("other", default);
            // ended reaching 1 means only the quick save ran; had SaveAsAsync("other") run as
            // well, other.json would be listed below.
            Assert.True(Engine.RunUntil(() => ended == 1, 30f));

            Assert.Equal(new[] { "quicksave.json" }, Run(Blueprints.GetBlueprintFilePathsAsync(default)).Select(Path.GetFileName));
            var data = new PersistenceService().LoadFromFile<SaveableBlueprintData>(Saved("quicksave"));
            // Author falls back to Unknown, Map comes from the scene name set in Fireworks(), and
            // the description counts the saved entities (2 here).
            Assert.Equal(("Unknown", Application.version, "Town", "Amazing show, containing 2 items!"), (data.Author, data.GameVersion, data.Map, data.Description));
            Assert.InRange((DateTime.UtcNow - data.ModifiedUtc).TotalMinutes, 0, 1);
            // Each save also writes one timestamped copy under Blueprints/Backups.
            Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Blueprints", "Backups"), "Backup_*_quicksave.json"));

            // Ids are taken before the changes, so the load can be checked to restore the moved
            // rocket and recreate the destroyed one under the same ids.
            var ids = new[] { kept.EntityInstanceId, gone.EntityInstanceId };
            kept.transform.position = Vector3.one;
            Object.Destroy(gone.gameObject);
            Engine.RunFrames(1);
            Assert.False(view.IsVisible);
            Blueprints.QuickLoad(fireworks.transform, default);
            Blueprints.LoadAndSpawnAsync(Saved("quicksave"), fireworks.transform, default);
            Engine.RunFrames(2);
            // Two frames into the load the view is already visible and the progressor sits at its
            // starting 0.01.
            Assert.Equal((true, 0.01f), (view.IsVisible, progressor.Progress));
            Assert.True(Engine.RunUntil(() => ended == 2, 30f));
            Assert.Equal((2, false, 1f), (begun, view.IsVisible, progressor.Progress));
            var entities = fireworks.GetComponentsInChildren<SaveableEntity>();
            // Each entity appears once, in spawn order, back at its saved position with its 90
            // degree yaw; Round removes float noise from eulerAngles.
            Assert.Equal(ids.Zip(new[] { A, B }, (id, p) => (id, p, 90f)), entities.Select(e => (e.EntityInstanceId, e.transform.position, Mathf.Round(e.transform.eulerAngles.y))));

            // The listing is empty after the delete even though the backup file still exists, so
            // only files directly in Blueprints are listed.
            Blueprints.Delete(Saved("quicksave"));
            Assert.Empty(Run(Blueprints.GetBlueprintFilePathsAsync(default)));
        }

        /// <summary>
        /// Uses the page's Save As popup three times: an empty name saves nothing, "one" saves the
        /// rocket at A and "two" saves it at B. The item for "one" must show its title,
        /// description, author and map. Selecting "two" and then "one" leaves only "one"
        /// highlighted, and loading the selection spawns the single rocket back at A.
        /// </summary>
        [Fact]
        public void BlueprintScreenSavesAsTheTypedNameListsFilesAndLoadsTheSelectedOne()
        {
            var fireworks = Fireworks();
            var rocket = Spawn(A);
            var page = BlueprintPage();
            Core.Messaging.Messenger.Broadcast(new MessengerEventPlayerSpawned(Player()));
            SaveAs(page, "");
            SaveAs(page, "one");
            rocket.transform.position = B;
            SaveAs(page, "two");
            Assert.True(Engine.RunUntil(() => Files().Length == 2, 30f));
            var one = Files().Single(f => f.Data.Title == "one");
            Assert.Equal(new[] { "one", "Amazing show, containing 1 items!", "Unknown", "Town" },
                new[] { "_titleText", "_descriptionText", "_authorText", "_mapText" }.Select(f => Inspector.Get<TMP_Text>(one, f).text));

            Files().Single(f => f.Data.Title == "two").Select();
            one.Select();
            // Ordered by title, so "one" comes first: selecting it cleared the highlight on "two".
            Assert.Equal(new[] { true, false }, Files().OrderBy(f => f.Data.Title).Select(f => Inspector.Get<GameObject>(f, "_highlightUI").activeSelf));
            page.LoadSelected();
            Engine.RunSeconds(5);
            Assert.Equal(A, Assert.Single(fireworks.GetComponentsInChildren<SaveableEntity>()).transform.position);
        }

        /// <summary>
        /// With save true a save is cancelled, with false a load of "show" is cancelled. Either way
        /// OnEndProgress must still fire once within 5 seconds, and a later save must not be
        /// blocked by the cancelled one.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACancelledSaveOrLoadEndsItsProgressAndTheNextSaveRuns(bool save)
        {
            var fireworks = Fireworks();
            Spawn(A);
            // "show" is saved first so the load case has a file to read.
            Run(Blueprints.SaveAsAsync("show", default));
            var ended = 0;
            BlueprintManager.OnEndProgress += () => ended++;
            var cancel = new CancellationTokenSource();
            _ = save ? Blueprints.SaveAsAsync("cancelled", cancel.Token) : Blueprints.LoadAndSpawnAsync(Saved("show"), fireworks.transform, cancel.Token);
            // Two frames let the operation start before it is cancelled.
            Engine.RunFrames(2);
            cancel.Cancel();
            Assert.True(Engine.RunUntil(() => ended == 1, 5f));
            Run(Blueprints.SaveAsAsync("next", default));
            Assert.True(File.Exists(Saved("next")));
        }

        /// <summary>
        /// Starts with show.json holding one rocket and a second, unsaved rocket in the scene. Each
        /// of the three page actions opens a popup that switches input to TextInput, and either
        /// button switches it back to GameInventory; only button 0 carries out the action.
        /// </summary>
        [Theory]
        [InlineData("Save", true)]
        [InlineData("Save", false)]
        [InlineData("Delete", true)]
        [InlineData("Delete", false)]
        [InlineData("Clear", true)]
        [InlineData("Clear", false)]
        public void SaveDeleteAndClearActOnlyWhenConfirmedAndRestoreTheContext(string action, bool confirm)
        {
            var fireworks = Fireworks();
            Spawn(A);
            Run(Blueprints.SaveAsAsync("show", default));
            Spawn(B);
            var page = BlueprintPage();
            Assert.True(Engine.RunUntil(() => Files().Length == 1, 30f));
            InputManager.Instance.SetContext(InputContext.GameInventory);
            Files()[0].Select();

            (action == "Save" ? page.SaveSelectedBlueprint : action == "Delete" ? page.DeleteSelectedBlueprint : (Action)page.ClearFireworks)();
            Assert.Equal(InputContext.TextInput, Context);
            Object.FindObjectOfType<UIPopup>().Data.Buttons[confirm ? 0 : 1].ExecuteClick();
            Assert.Equal(InputContext.GameInventory, Context);
            Engine.RunSeconds(5);
            var data = new PersistenceService().LoadFromFile<SaveableBlueprintData>(Saved("show"));
            // Expected count in show.json: a confirmed Delete removes the file (null data counts
            // as 0), a confirmed Save overwrites it with both rockets, and anything else keeps the
            // one saved rocket.
            Assert.Equal(confirm && action == "Delete" ? 0 : confirm && action == "Save" ? 2 : 1, data?.Entities.Count ?? 0);
            // Only a confirmed Clear removes the two rockets from the scene.
            Assert.Equal(confirm && action == "Clear" ? 0 : 2, fireworks.GetComponentsInChildren<SaveableEntity>().Length);
        }

        /// <summary>
        /// Both services are checked the same way: a missing file loads as null, and a blueprint's
        /// author, entity id and position survive a save and load. The binary service also throws
        /// SerializationException when a saved Version is read back as object.
        /// </summary>
        [Theory]
        [InlineData(typeof(PersistenceService))]
        [InlineData(typeof(BinaryPersistenceService))]
        public void PersistenceServicesRoundTripOrGiveTheDefaultAndBinaryRefusesOtherTypes(Type serviceType)
        {
            var service = (IPersistenceService)Activator.CreateInstance(serviceType);
            var path = Path.Combine(DataPath, "state");
            Assert.Null(service.LoadFromFile<SaveableBlueprintData>(path));
            service.SaveToFile(new SaveableBlueprintData { Author = "me", Entities = { new SaveableEntityData { EntityInstanceId = "a", Position = A } } }, path);
            var back = service.LoadFromFile<SaveableBlueprintData>(path);
            Assert.Equal(("me", "a", A), (back.Author, back.Entities[0].EntityInstanceId, (Vector3)back.Entities[0].Position));
            service.SaveToFile(new Version(1, 2), path);
            if (service is BinaryPersistenceService) Assert.Throws<SerializationException>(() => service.LoadFromFile<object>(path));
        }

        /// <summary>
        /// Builds the rocket definition and prefab, the FireworksManager with its BlueprintManager,
        /// and sets the current scene name to Town so saves record that map.
        /// </summary>
        private FireworksManager Fireworks()
        {
            _rocket = Engine.CreatePrefab("Rocket");
            var rocket = Item("rocket", _fireworks, _rocket);
            Add<SaveableEntity>(_rocket, ("_entityDefinition", rocket));
            var go = Build("FireworksManager");
            Add<BlueprintManager>(go, ("_entityDefinitionDatabase", Database(new[] { rocket })), ("_spawnEffectPrefab", Engine.CreatePrefab("SpawnEffect")));
            var fireworks = Add<FireworksManager>(go);
            go.SetActive(true);
            Inspector.Set(SceneLoadingManager.Instance, "_currentLoadedSceneName", "Town");
            Run(Blueprints.GetBlueprintFilePathsAsync(default)); // the page lists at start, creating the folder
            return fireworks;
        }

        private SaveableEntity Spawn(Vector3 at)
        {
            // Every rocket gets a 90 degree yaw, which the quick save test expects to survive a
            // round trip.
            var entity = FireworksManager.Instance.Spawn(_rocket, at, Quaternion.Euler(0, 90, 0)).GetComponent<SaveableEntity>();
            Engine.RunFrames(1);
            return entity;
        }

        private static InputContext Context => InputManager.Instance.CurrentContext;

        /// <summary>
        /// Fails the test unless the task completes within 30 seconds of engine frames.
        /// </summary>
        private static void Run(UniTask task) => Assert.True(Engine.RunUntil(() => task.AsTask().IsCompleted, 30f));

        /// <summary>
        /// Returns default rather than failing on timeout, leaving the caller's assertion to report
        /// it.
        /// </summary>
        private static T Run<T>(UniTask<T> task) => Engine.RunUntil(() => task.AsTask().IsCompleted, 30f) ? task.AsTask().Result : default;

        /// <summary>
        /// Builds the blueprint page. One "Ask" popup with a name field and Yes/No buttons serves
        /// all four page popups, so button 0 is confirm and button 1 is cancel everywhere. The list
        /// item prefab has the six text fields, a highlight and a button.
        /// </summary>
        private static BlueprintPageManager BlueprintPage()
        {
            new GameObject("InputManager").AddComponent<InputManager>();
            var popup = Engine.CreatePrefab("Ask");
            Add<TMP_InputField>(Child("Name", popup.transform));
            Add<UIPopup>(popup).Data.Buttons.AddRange(new[] { Add<UIButton>(Child("Yes", popup.transform)), Add<UIButton>(Child("No", popup.transform)) });
            UIPopupDatabase.Add("Ask", popup);
            var item = Engine.CreatePrefab("Item");
            Add<BlueprintListItemButton>(item, new[] { "_titleText", "_descriptionText", "_authorText", "_lastUpdatedText", "_gameVersionText", "_mapText" }
                .Select(f => (f, (object)Add<TextMeshProUGUI>(Child(f, item.transform)))).Append(("_highlightUI", Child("Highlight", item.transform))).Append(("_button", Add<UIButton>(item))).ToArray());
            var go = Build("Page");
            var list = Add<BlueprintFileList>(go, ("_blueprintItemsContainer", Child("Files", go.transform)), ("_loadingIndicator", Child("Loading", go.transform)),
                ("_blueprintListItemButtonPrefab", item.GetComponent<BlueprintListItemButton>()));
            var page = Add<BlueprintPageManager>(go, ("_blueprintFileList", list), ("_popupDeleteBlueprint", "Ask"), ("_popupClearFireworks", "Ask"),
                ("_popupOverwriteBlueprint", "Ask"), ("_popupSaveAsBlueprintName", "Ask"));
            go.SetActive(true);
            return page;
        }

        /// <summary>
        /// List items currently under the file list's container; the list fills in asynchronously,
        /// so callers wait on its length.
        /// </summary>
        private static BlueprintListItemButton[] Files() =>
            Inspector.Get<GameObject>(Object.FindObjectOfType<BlueprintFileList>(), "_blueprintItemsContainer").GetComponentsInChildren<BlueprintListItemButton>();

        /// <summary>
        /// Opens Save As, types name, presses button 0 and waits 3 seconds. It checks that input
        /// went to TextInput and back, and that a file exists exactly when name is non-empty.
        /// </summary>
        private void SaveAs(BlueprintPageManager page, string name)
        {
            page.SaveAs();
            Assert.Equal(InputContext.TextInput, Context);
            var popup = Object.FindObjectOfType<UIPopup>();
            popup.GetComponentInChildren<TMP_InputField>().text = name;
            popup.Data.Buttons[0].ExecuteClick();
            Engine.RunSeconds(3);
            Assert.Equal(InputContext.GameInventory, Context);
            Assert.Equal(name != "", File.Exists(Saved(name)));
        }
    }
}
