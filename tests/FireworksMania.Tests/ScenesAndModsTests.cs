/*
 * World builds the persistent Bootstrapper and ModManager objects and registers the Loading,
 * MapEssentials and Park scenes, whose content is built when each scene loads. Loads are started
 * through map buttons or SceneLoadingActions and pumped by Load, which samples the loading screen
 * every frame until another "Loaded map '" line is logged. The mod helpers write .mod files into
 * the local Mods folder or into mod.io install directories and register assets under a mod's path;
 * this happens before World and Refresh make ModManager and the map selection screen read them.
 * The tests then assert on scene names, log lines, broadcast messages and the state left on the
 * loaded objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DarkTonic.MasterAudio;
using Doozy.Engine;
using Doozy.Engine.Progress;
using Doozy.Engine.UI;
using Enviro;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.Inventory;
using FireworksMania.Modding;
using FireworksMania.ScriptableObjects;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using FireworksMania.UI;
using ModIO;
using QFSW.QC;
using TMPro;
using UMod;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Messenger = FireworksMania.Core.Messaging.Messenger;
using ConsoleCommands = FireworksMania.Assets.FireworksMania.Scripts.Common.ConsoleCommands;
using Env = FireworksMania.Assets.FireworksMania.Scripts.Common.ConsoleCommands.ModIoEnvironmentEnum;
using ModManager = FireworksMania.Modding.ModManager;
using Object = UnityEngine.Object;

namespace FireworksMania.Tests
{
    public class ScenesAndModsTests : GameTest
    {
        /// <summary>
        /// Awoken records the frame of Awake so startup prefabs can be put in creation order;
        /// Initialized counts Initialize calls, which the map test expects to be exactly one.
        /// </summary>
        public class Probe : MonoBehaviour, INeedInitalization
        {
            public int Awoken, Initialized;
            private void Awake() => Awoken = Time.frameCount;
            public IEnumerator Initialize() { Initialized++; yield break; }
        }

        /// <summary>
        /// Scene names in load order, filled by the sceneLoaded handler World adds.
        /// </summary>
        private readonly List<string> _loaded = new List<string>();
        /// <summary>
        /// _spawned collects player-spawned messages, and _heard collects load-completed and
        /// day/night messages; both listeners are added when Park loads.
        /// </summary>
        private readonly List<object> _spawned = new List<object>(), _heard = new List<object>();
        private MapDefinition _park;
        private Material _gameMaterial;
        private GameObject _loadingLight;
        private TMP_Text _progressText, _modText;
        private Progressor _progressor, _modProgressor;
        /// <summary>
        /// Path of the local map mod file, set by MapMods so a test can register a map definition
        /// under it.
        /// </summary>
        private string _localMap;

        private string ModsDir => Path.Combine(Application.persistentDataPath, "Mods");
        /// <summary>
        /// Counts "Loaded map '" log lines; Load waits for this count to rise.
        /// </summary>
        private int MapsLoaded => Log.Count(l => l.Message.StartsWith("Loaded map '"));
        private static bool IsLoaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;
        private static string Active => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Scene and map name are both name. With settings it sets catcher depth -50, start hour
        /// 22, snow and sky intensity 0.3. These differ from MapEssentials' own values (catcher at
        /// -10, Cloudy 1, intensity 0.7), so the tests can tell whether the definition was applied.
        /// </summary>
        private static MapDefinition Map(string name, bool settings = true)
        {
            var map = Asset<MapDefinition>(("_mapName", name), ("_sceneName", name));
            if (!settings) return map;
            Inspector.Set(map.GameSettings, "_objectCatcherDepth", new OptionalValue<float>(-50f));
            Inspector.Set(map.TimeSettings, "_startTimeOfDay", new OptionalValue<float>(22f));
            Inspector.Set(map.WeatherSettings, "_startWeather", new OptionalValue<WeatherPresetType>(WeatherPresetType.Snow));
            Inspector.Set(map.SkySettings, "_intensity", new OptionalValue<float>(0.3f));
            return map;
        }

        // The persistent Bootstrapper/ModManager objects and the Loading, MapEssentials and Park scenes.
        private void World(bool accepted = true, bool settings = true)
        {
            // Whether the mod terms are accepted decides, in the tests below, if workshop maps and
            // mods are read at all.
            GlobalSettings.ModTermsOfUseAccepted = accepted;
            // Added before any load, so _loaded sees every scene loaded from here on.
            SceneManager.sceneLoaded += (s, m) => _loaded.Add(s.name);
            var player = Engine.CreatePrefab("Player");
            Add<Player>(player, ("_camera", player.AddComponent<Camera>()), ("_audioListener", player.AddComponent<AudioListener>()));
            var boot = Build("Bootstrapper");
            Add<SceneLoadingManager>(boot, ("_playerPrefab", player));
            boot.AddComponent<SceneLoadingActions>();
            boot.AddComponent<QuantumConsole>();
            boot.SetActive(true);
            var mods = Build("ModManager");
            _park = Map("Park", settings);
            // Named like the mod's own ModToolMat; the mod test expects the mod rocket's material
            // to be swapped for this very instance.
            _gameMaterial = new Material((Shader)null) { name = "ModToolMat" };
            Add<ModManager>(mods, ("_dynamicSoundGroupCreatorReferenceForInstancing", Child("Creator", mods.transform).AddComponent<DynamicSoundGroupCreator>()),
                ("_buildInMapDefinitions", new[] { _park }), ("_modToolMaterialsToReplace", new[] { _gameMaterial }));
            mods.SetActive(true);
            Engine.RegisterScene("Loading", () =>
            {
                // The progress text and progressor are captured so Load can sample them.
                // _loadingLight is a Loading scene object that the map test expects to end up in
                // Park under DynamicGameObjectContainer.
                var ui = Child("UI", Child("Root").transform);
                var variant = new SceneLoadingUIController.LoadingScreenMetadata { BackgroundSprites = new[] { Sprite.Create(null, default, default) }, Text = new LocalizedString("Tip") };
                Add<SceneLoadingUIController>(ui, ("_backgroundImage", ui.AddComponent<Image>()), ("_messageText", Child("Tip", ui.transform).AddComponent<TextMeshProUGUI>()),
                    ("_progressText", _progressText = ui.AddComponent<TextMeshProUGUI>()), ("_progressor", _progressor = ui.AddComponent<Progressor>()), ("_backgroundVariants", new[] { variant }));
                _loadingLight = Child("LoadingLight");
            });
            Engine.RegisterScene("MapEssentials", () =>
            {
                // The catcher at y -10 and sky intensity 0.7 are the values that remain when the
                // map sets nothing.
                Child("Catcher").AddComponent<ObjectCatcher>().transform.position = new Vector3(0, -10, 0);
                var enviro = Child("Enviro").AddComponent<EnviroManager>();
                enviro.Sky.Settings.intensity = 0.7f;
                enviro.Weather.ChangeWeather("Cloudy 1");
                Add<InventoryManager>(Child("Inventory"), ("_entityDefinitionDatabase", Asset<EntityDefinitionDatabase>()));
                Child("Input").AddComponent<InputManager>();
                var hud = Child("PlayerUI");
                Add<PlayerUIManager>(hud, ("_objectInfoView", hud.AddComponent<UIView>()), ("_throwingForceView", hud.AddComponent<UIView>()),
                    ("_objectInfoLabel", hud.AddComponent<TextMeshProUGUI>()), ("ToolMenuToggleToolTip", Asset<TooltipMetadata>()), ("InventoryToggleToolTip", Asset<TooltipMetadata>()));
            });
            Engine.RegisterScene("Park", () =>
            {
                Child("Spawn").AddComponent<PlayerSpawnLocation>();
                Child("Init").AddComponent<Probe>();
                Child("Broadcaster").AddComponent<EnviroMessageBroadcaster>();
                // Listening starts inside Park, so only messages sent once Park exists are heard.
                Listen<MessengerEventPlayerSpawned>(_spawned);
                Listen<MessengerEventLoadSceneCompleted>(_heard);
                Listen<MessengerEventDayNightChanged>(_heard);
            });
        }

        /// <summary>
        /// Runs start and then frames until one more map-loaded line than before is logged, failing
        /// after 60 seconds. Each frame it records the loading text and progress, so tests can
        /// check what the loading screen showed.
        /// </summary>
        private List<(string Text, float Value)> Load(Action start)
        {
            var seen = new List<(string, float)>();
            var count = MapsLoaded;
            start();
            Assert.True(Engine.RunUntil(() =>
            {
                // _progressText is null before any Loading scene was built and compares equal to
                // null once that scene's objects are destroyed, so sampling only happens while the
                // screen exists.
                if (_progressText != null) seen.Add((_progressText.text, _progressor.Progress));
                return MapsLoaded > count;
            }, 60f));
            return seen;
        }

        private MapSelectionButton Button(MapData data)
        {
            var go = Build("Button");
            var button = Add<MapSelectionButton>(go, ("_image", go.AddComponent<Image>()), ("_nameLabel", go.AddComponent<TextMeshProUGUI>()));
            go.SetActive(true);
            button.Setup(data);
            return button;
        }

        /// <summary>
        /// Loads Park by pressing a map button set up from the built-in Park definition.
        /// </summary>
        private List<(string Text, float Value)> LoadPark() => Load(Button(new MapData(new BuildInMapData(_park))).LoadMap);

        /// <summary>
        /// Builds the map selection screen, refreshes it and waits until its coroutine field
        /// clears. With closedWhileLoading, a first refresh is cut short by disabling and enabling
        /// the screen one frame in, and the second refresh must still complete. Returns the buttons
        /// in list order, inactive ones included.
        /// </summary>
        private MapSelectionButton[] Refresh(bool closedWhileLoading = false)
        {
            var prefab = Engine.CreatePrefab("MapButton");
            var button = Add<MapSelectionButton>(prefab, ("_image", prefab.AddComponent<Image>()), ("_nameLabel", prefab.AddComponent<TextMeshProUGUI>()));
            var ui = Build("MapSelection");
            var list = Child("List", ui.transform);
            var maps = Add<MapSelectionUIController>(ui, ("_mapSelectButtonPrefab", button), ("_mapButtonListContainer", list), ("_mapButtonListScrollview", Child("Scroll", ui.transform)), ("_mapLoadingPanel", Child("Panel", ui.transform)));
            Add<ModLoadingProgressUIController>(ui, ("_progressText", _modText = ui.AddComponent<TextMeshProUGUI>()), ("_progressor", _modProgressor = ui.AddComponent<Progressor>()));
            ui.SetActive(true);
            if (closedWhileLoading)
            {
                maps.Refresh();
                Engine.RunFrames(1);
                ui.SetActive(false);
                ui.SetActive(true);
            }
            maps.Refresh();
            Assert.True(Engine.RunUntil(() => Inspector.Get<Coroutine>(maps, "_currentRunningCoroutine") == null, 10f));
            return list.GetComponentsInChildren<MapSelectionButton>(true);
        }

        /// <summary>
        /// The file name drops spaces, e.g. "Local Map" becomes LocalMap.mod; maps marks it as a
        /// map mod.
        /// </summary>
        private static string Mod(string dir, string name, bool maps = false)
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name.Replace(" ", "") + ".mod");
            File.WriteAllText(path, $"name={name}\nversion=1.0\nmaps={maps}");
            return path;
        }

        /// <summary>
        /// Adds a mod.io profile whose build id is id * 10 (id 1 gives 10) with version 1.2, marks
        /// it enabled and subscribed, and returns its install directory.
        /// </summary>
        private static string Workshop(int id, string name, params string[] tags)
        {
            ModIO.ModManager.AddToLocalStore(new ModProfile { id = id, name = name, currentBuild = new Modfile { id = id * 10, version = "1.2" }, tagNames = tags });
            LocalUser.EnabledModIds.Add(id);
            LocalUser.SubscribedModIds.Add(id);
            return ModIO.ModManager.GetModInstallDirectory(id, id * 10);
        }

        /// <summary>
        /// Creates a working workshop map, a workshop map with two .mod files (which the map list
        /// must skip with a warning), a local map and a local mod without maps.
        /// </summary>
        private void MapMods()
        {
            Mod(Workshop(1, "Workshop Map", "Map"), "Workshop Map", true);
            var broken = Workshop(2, "Broken Map", "Map");
            Mod(broken, "A", true);
            Mod(broken, "B", true);
            _localMap = Mod(ModsDir, "Local Map", true);
            Mod(ModsDir, "Items");
        }

        /// <summary>
        /// Sets up a local Items mod. It holds a rocket whose renderer uses a fresh ModToolMat, two
        /// startup prefabs registered B first with sort orders 2 and 1, and a ModBang sound group
        /// with one clip. Returns the rocket so its material can be checked.
        /// </summary>
        private GameObject ModContent()
        {
            var items = Mod(ModsDir, "Items");
            var rocket = Engine.CreatePrefab("Rocket");
            rocket.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) { name = "ModToolMat" } };
            ModAssets.Register(items, "Rocket.asset", Asset<BaseInventoryEntityDefinition>(("_id", "mod_rocket"), ("_prefabGameObject", rocket)));
            foreach (var (name, order) in new[] { ("StartupB", 2), ("StartupA", 1) })
            {
                var prefab = Engine.CreatePrefab(name);
                prefab.AddComponent<Probe>();
                ModAssets.Register(items, name + ".asset", Asset<StartupPrefabDefinition>(("_prefabGameObject", prefab), ("_sortOrder", order)));
            }
            var bang = Asset<GameSoundDefinition>(("_audioVariationClips", new[] { new AudioClip("bang") }));
            bang.name = "ModBang";
            ModAssets.Register(items, "ModBang.asset", bang);
            return rocket;
        }

        /// <summary>
        /// Splash must still be active at 5.9 seconds and the Loading scene must be up within half
        /// a second more. A main menu request made during that load is refused with an error. A
        /// day/night listener added before the switch no longer hears broadcasts once MainMenu is
        /// loaded.
        /// </summary>
        [Fact]
        public void SplashGoesToTheMainMenuAfterSixSecondsThroughLoadingAndRefusesASecondLoad()
        {
            World();
            Engine.RegisterScene("Splash", () => Child("Splash").AddComponent<SplashSceneManager>());
            SceneManager.LoadScene("Splash");
            var dropped = 0;
            Messenger.AddListener<MessengerEventDayNightChanged>(m => dropped++);
            Engine.RunSeconds(5.9f);
            Assert.Equal("Splash", Active);
            Assert.True(Engine.RunUntil(() => IsLoaded("Loading"), 0.5f));
            Object.FindObjectOfType<SceneLoadingActions>().LoadMainMenu();
            Assert.True(Logged("already trying to load another scene", LogType.Error));
            Assert.True(Engine.RunUntil(() => !IsLoaded("Loading"), 5f));
            Assert.Equal("MainMenu", Active);
            // Loading appears once, so the refused request started no second load.
            Assert.Equal(new[] { "Splash", "Loading", "MainMenu" }, _loaded);
            Messenger.Broadcast(new MessengerEventDayNightChanged(true));
            Assert.Equal(0, dropped);
        }

        /// <summary>
        /// Loading Park merges MapEssentials into it, so the catcher lives in Park, and unloads
        /// Loading. It applies the map settings, initializes the Probe once, records a map_loaded
        /// analytics event, spawns an enabled player in Park and broadcasts the spawn and load
        /// completion once each.
        /// </summary>
        [Fact]
        public void LoadingABuiltInMapMergesItsScenesAppliesTheDefinitionAndSpawnsThePlayer()
        {
            World();
            var seen = LoadPark();
            Assert.Equal("Park", Active);
            Assert.False(IsLoaded("MapEssentials") || IsLoaded("Loading"));
            var shown = new[] { "Loading 'MapEssentials'", "Loading 'Park'", "Initializing...", "Initializing environment..." };
            // Distinct keeps the first appearance of each text, so this checks the four steps were
            // shown in this order, ignoring any other texts.
            Assert.Equal(shown, seen.Select(s => s.Text).Distinct().Where(shown.Contains));
            var catcher = Object.FindObjectOfType<ObjectCatcher>();
            Assert.Equal(("Park", -50f), (catcher.gameObject.scene.name, catcher.transform.position.y));
            Assert.Equal(1, Object.FindObjectOfType<Probe>().Initialized);
            // The Loading scene's light is moved into Park rather than unloaded with its scene.
            Assert.Equal(("Park", "DynamicGameObjectContainer"), (_loadingLight.scene.name, _loadingLight.transform.parent.name));
            var enviro = EnviroManager.instance;
            // The definition's hour 22, snow and intensity 0.3 replace MapEssentials' Cloudy 1 and
            // 0.7.
            Assert.Equal((22, "Snow", 0.3f), (enviro.Time.hours, enviro.Weather.targetWeatherType.name, enviro.Sky.Settings.intensity));
            Assert.Contains(AnalyticsService.RecordedEvents, e => e.EventName == "map_loaded" && (string)e.Parameters["map_name"] == "Park");
            var player = Object.FindObjectOfType<Player>();
            Assert.Equal("Park", player.gameObject.scene.name);
            Assert.True(player.Camera.enabled);
            Assert.Same(player, ((MessengerEventPlayerSpawned)_spawned.Single()).Player);
            Assert.Equal("Park", _heard.OfType<MessengerEventLoadSceneCompleted>().Single().SceneName);
        }

        /// <summary>
        /// With no map settings, the catcher stays at y -10, the hour at 12 and sky intensity at
        /// 0.7, but the weather becomes Clear Sky rather than MapEssentials' Cloudy 1.
        /// </summary>
        [Fact]
        public void UnsetMapSettingsLeaveCatcherTimeAndSkyAsTheyWereAndTheWeatherClear()
        {
            World(settings: false);
            LoadPark();
            var enviro = EnviroManager.instance;
            Assert.Equal(-10f, Object.FindObjectOfType<ObjectCatcher>().transform.position.y);
            Assert.Equal((12, "Clear Sky", 0.7f), (enviro.Time.hours, enviro.Weather.targetWeatherType.name, enviro.Sky.Settings.intensity));
        }

        [Fact]
        public void SceneLoadingActionsRestartTheMapGoToTheMenuAndToUnableToConnectWithoutLoadingScreen()
        {
            World();
            LoadPark();
            var actions = Object.FindObjectOfType<SceneLoadingActions>();
            var first = Object.FindObjectOfType<Player>();
            // Restarting from an open in-game menu must leave exactly one new player in Park and
            // the console and inventory keys working.
            GameEventMessage.SendEvent(PlayerUIManager.EventIds.ShowIngameMenu);
            Load(actions.RestartCurrentMap);
            Assert.Equal("Park", Active);
            // A destroyed Unity object converts to false, so the first player was destroyed by the
            // restart.
            Assert.False(first);
            Assert.Single(Object.FindObjectsOfType<Player>());
            Tap("UI/Console");
            Assert.True(QuantumConsole.Instance.IsActive);
            Tap("UI/Console");
            Tap("Player/Inventory");
            Assert.Equal(InputContext.GameInventory, InputManager.Instance.CurrentContext);
            actions.LoadMainMenu();
            Assert.True(Engine.RunUntil(() => Active == "MainMenu" && !IsLoaded("Loading"), 5f));
            // Cleared so only scenes loaded by the next call are seen; UnableToConnect alone means
            // no Loading scene was used.
            _loaded.Clear();
            actions.LoadUnableToConnectScene();
            Engine.RunFrames(2);
            Assert.Equal(new[] { "UnableToConnect" }, _loaded);
            Assert.Equal("UnableToConnect", Active);
        }

        [Fact]
        public void EnviroBroadcasterTellsNightAfterTheMapLoadedAndDayWhenItBegins()
        {
            World();
            LoadPark();
            // Skipping the day/night messages sent before the map finished leaves the
            // load-completed message first; the next message must be a night message.
            Assert.False(((MessengerEventDayNightChanged)_heard.SkipWhile(m => m is MessengerEventDayNightChanged).ElementAt(1)).IsDay);
            // The clock is set to 5.99 hours, and a day message must then be broadcast within 10
            // seconds.
            EnviroManager.instance.Time.SetTimeOfDay(5.99f);
            Assert.True(Engine.RunUntil(() => _heard.Last() is MessengerEventDayNightChanged { IsDay: true }, 10f));
        }

        /// <summary>
        /// Without accepted terms only the built-in Park is listed and a warning says no mods are
        /// loaded. With them, the workshop map and the local map follow Park, the two-file workshop
        /// map is skipped with a warning, and the update check logs version 1.2. Either way the
        /// label reports the total and the progressor ends at 1.
        /// </summary>
        [Theory]
        [InlineData(false, false, "Park")]
        [InlineData(true, true, "Park", "Workshop Map", "Local Map")]
        public void MapSelectionListsBuiltInMapsAndOnceAcceptedWorkshopAndLocalMapMods(bool accepted, bool closedWhileLoading, params string[] names)
        {
            MapMods();
            World(accepted);
            Assert.Equal(names, Refresh(closedWhileLoading).Select(b => b.GetComponent<TMP_Text>().text));
            Assert.Equal(accepted, Logged("Checking for updates 'Workshop Map' (1.2)"));
            Assert.Equal(accepted, Logged("'Broken Map' as it is marked as a 'Map' and contains multiple .mod files", LogType.Warning));
            Assert.Equal(!accepted, Logged("No mods will be loaded before the Terms Of Use", LogType.Warning));
            Assert.Equal(($"Found {names.Length} maps in total", 1f), (_modText.text, _modProgressor.Progress));
        }

        [Fact]
        public void PressingAMapModButtonLoadsItsMapDefinitionAndAnotherMapUnloadsIt()
        {
            MapMods();
            World();
            var lake = Map("Lake");
            ModAssets.Register(_localMap, "Lake.asset", lake);
            // Index 2 is Local Map (Park, Workshop Map, Local Map), whose Lake definition then
            // becomes the current one.
            Load(Refresh()[2].LoadMap);
            Assert.Equal("Lake", Active);
            Assert.Same(lake, ModManager.Instance.CurrentMapDefinition);
            Load(Refresh()[0].LoadMap);
            Assert.Equal("Park", Active);
            Assert.True(Logged("Unloading map mod 'Local Map'"));
        }

        /// <summary>
        /// Startup prefabs are instantiated into Park by sort order, A before B, with progress 0.5
        /// shown for the first of two. The mod's ModBang group replaces the existing one, and the
        /// rocket's ModToolMat is swapped for the game's material.
        /// </summary>
        [Fact]
        public void AcceptedModsBringItemsStartupPrefabsInOrderSoundsAndGameMaterials()
        {
            var rocket = ModContent();
            World();
            var oldBang = Child("ModBang").AddComponent<MasterAudioGroup>();
            Object.DontDestroyOnLoad(oldBang.gameObject);
            var seen = Load(Refresh()[0].LoadMap);
            Assert.True(InventoryManager.Instance.Items.ContainsKey("mod_rocket"));
            var probes = Object.FindObjectsOfType<Probe>().Where(p => p.name.StartsWith("Startup")).OrderBy(p => p.Awoken).ToArray();
            Assert.Equal(new[] { "StartupA(Clone)", "StartupB(Clone)" }, probes.Select(p => p.name));
            Assert.All(probes, p => Assert.Equal("Park", p.gameObject.scene.name));
            Assert.Contains(("Instansiating 'StartupA' from mod 'Items' - (1/2)", 0.5f), seen);
            // oldBang was kept across loads with DontDestroyOnLoad, so its destruction shows the
            // mod's group took its place.
            Assert.False(oldBang);
            Assert.Equal("bang", MasterAudio.GrabGroup("ModBang").clips.Single().name);
            Assert.Same(_gameMaterial, rocket.GetComponent<MeshRenderer>().sharedMaterials.Single());
        }

        /// <summary>
        /// The Items mod files exist, but with the terms declined no mod host is created and the
        /// mod rocket never reaches the inventory.
        /// </summary>
        [Fact]
        public void WithoutAcceptedTermsNoModIsLoadedForTheMap()
        {
            ModContent();
            World(accepted: false);
            Load(Refresh()[0].LoadMap);
            Assert.Empty(ModHost.AllModHosts);
            Assert.False(InventoryManager.Instance.Items.ContainsKey("mod_rocket"));
        }

        /// <summary>
        /// A local and a workshop mod both load with the first map. Appending to the Items file is
        /// logged as a change without any frames running, so SpinWait polls the log in real time.
        /// Clearing the enabled ids disables Sparklers. At the next map load, Items is unloaded and
        /// loaded again, while Sparklers stays unloaded.
        /// </summary>
        [Fact]
        public void ChangedAndDisabledModsAreUnloadedBeforeTheNextMap()
        {
            var items = Mod(ModsDir, "Items");
            Mod(Workshop(3, "Sparklers"), "Sparklers");
            World();
            Load(Refresh()[0].LoadMap);
            Assert.Equal(2, ModHost.AllLoadedModHosts.Length);
            File.AppendAllText(items, "\nauthor=me");
            Assert.True(SpinWait.SpinUntil(() => Logged("Detected mod file change"), 5000));
            LocalUser.EnabledModIds.Clear();
            Load(Refresh()[0].LoadMap);
            Assert.True(Logged("Unloading mod 'Items' due to detected changes"));
            Assert.True(Logged("Unloading mod 'Sparklers' as it is marked as Disabled"));
            Assert.Equal(new[] { "Items" }, ModHost.AllLoadedModHosts.Select(h => h.CurrentMod.NameInfo.ModName));
        }

        /// <summary>
        /// Builds the workshop view with terms and browser child views and runs one frame before
        /// the caller reads which view is visible.
        /// </summary>
        private (ModWorkshopView, UIView, UIView) WorkshopView()
        {
            var go = Build("Workshop");
            var terms = Child("Terms", go.transform).AddComponent<UIView>();
            var browser = Child("Browser", go.transform).AddComponent<UIView>();
            var view = Add<ModWorkshopView>(go, ("_modBrowserView", browser), ("_modTermsOfUseView", terms), ("_acceptButton", Child("Accept", go.transform).AddComponent<UIButton>()),
                ("_subscribtionView", go.AddComponent<ModIO.UI.SubscriptionsView>()), ("_explorerView", go.AddComponent<ModIO.UI.ExplorerView>()));
            go.SetActive(true);
            Engine.RunFrames(1);
            return (view, terms, browser);
        }

        /// <summary>
        /// The terms stay up until accepted, and the acceptance survives an engine reset.
        /// </summary>
        [Fact]
        public void WorkshopShowsTheTermsUntilAcceptedThenTheBrowserAndKeepsTheChoice()
        {
            var (view, terms, browser) = WorkshopView();
            Assert.Equal((true, false), (terms.IsVisible, browser.IsVisible));
            view.AcceptTermsOfUse();
            Assert.Equal((false, true), (terms.IsVisible, browser.IsVisible));
            Engine.Reset(DataPath);
            (_, terms, browser) = WorkshopView();
            Assert.Equal((false, true), (terms.IsVisible, browser.IsVisible));
        }

        /// <summary>
        /// Mod 2 starts disabled. Activate-all enables both in id order, deactivate-all clears
        /// them, and unsubscribe-all then leaves, after a reset, nothing enabled or subscribed and
        /// both install directories deleted.
        /// </summary>
        [Fact]
        public void WorkshopActivatesDeactivatesAndUnsubscribesAllMods()
        {
            var dirs = new[] { Workshop(1, "A"), Workshop(2, "B") };
            foreach (var dir in dirs) Directory.CreateDirectory(dir);
            LocalUser.EnabledModIds.Remove(2);
            var (view, _, _) = WorkshopView();
            view.ActivateAllMods();
            Assert.Equal(new[] { 1, 2 }, LocalUser.EnabledModIds);
            view.DeactivateAllMods();
            Assert.Empty(LocalUser.EnabledModIds);
            view.ActivateAllMods();
            view.UnsubAllMods();
            Engine.Reset(DataPath);
            Assert.Empty(LocalUser.EnabledModIds);
            Assert.Empty(LocalUser.SubscribedModIds);
            Assert.All(dirs, d => Assert.False(Directory.Exists(d)));
        }

        /// <summary>
        /// The component keeps its object active only in the Test environment. The environment is a
        /// static setting, so it is restored in finally for the tests that follow.
        /// </summary>
        [Theory]
        [InlineData(Env.Production, false)]
        [InlineData(Env.Test, true)]
        public void TestModIoObjectsStayOnlyInTheTestEnvironment(Env environment, bool active)
        {
            var before = ConsoleCommands.ModIoEnvironment;
            try
            {
                ConsoleCommands.ModIoEnvironment = environment;
                var go = Build("TestOnly");
                go.AddComponent<EnableOnTestModIoBehavior>();
                go.SetActive(true);
                Engine.RunFrames(1);
                Assert.Equal(active, go.activeSelf);
            }
            finally
            {
                ConsoleCommands.ModIoEnvironment = before;
            }
        }
    }
}
