/*
 * Persistent singleton that runs scene transitions as coroutines behind a "Loading" scene.
 * MessengerEventLoadScene triggers a plain scene load, and MessengerEventLoadMap a full map load.
 * Unity's sceneLoaded hook also starts a map load for any scene that opens while idle and is not
 * in the skip set. A map load brings in MapEssentials, unloads dirty and disabled mods, resolves
 * the map definition, then loads the map scene and mods. It then merges the scenes, initializes
 * components, moves loading-scene objects over, applies environment settings, spawns the player
 * and reports completion. _isBusyLoadingScene rejects requests that overlap a running load.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using Enviro;

using FireworksMania.Core;
using FireworksMania.Core.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Modding;
using FireworksMania.Core.Messaging;

using Unity.Services.Analytics;
using Messenger = FireworksMania.Core.Messaging.Messenger;

namespace FireworksMania.Common
{
	/// <summary>
	/// There is/should be only one `SceneLoadingManager` and the responsibility is to handling of scene loading tasks,
	///
	/// Absolutely critical
	/// Find childobjects and progress report it should implement INeedInitalization, as we can initialize in a controlled manner
	/// 
	/// Magic GameObject Names Involved:
	///  -Each Root GameObject from Loading Scene will be parent to GameObject named 'DynamicGameObjectContainer' as the loading scene will not persist
	/// </summary>
	public class SceneLoadingManager : MonoBehaviour
    {

        /// <summary>
        /// Scene shown during every transition. It is always unloaded as the final step of each
        /// load coroutine.
        /// </summary>
        private static readonly string _loadingSceneName = "Loading";
        private static readonly string _mapEssentialsSceneName = "MapEssentials";

        /// <summary>
        /// Scenes for which the sceneLoaded hook never starts a map load. Any other scene opened
        /// while idle is treated as a map scene; for example "Splash" is skipped but a map scene
        /// name is not.
        /// </summary>
        private readonly HashSet<string> _skipMapEssentialsWrappingAndModLoadingSceneNames = new HashSet<string>() { _loadingSceneName, _mapEssentialsSceneName, "UnableToConnect", "Splash", "MainMenu" };
        
        [SerializeField]
        private GameObject _playerPrefab = default!;

        /// <summary>
        /// Set at the start of each load coroutine and cleared only as its last statement. Requests
        /// arriving in between are logged and dropped.
        /// </summary>
        private bool _isBusyLoadingScene = false;
        private string _currentLoadedSceneName = default!;
        /// <summary>
        /// Null after a plain scene load. After a map load it holds the MapData that was passed in,
        /// which may itself be null when started from sceneLoaded with no matching item.
        /// </summary>
        private MapData? _currentMapData;

        #region Awake/OnDestory

        private static SceneLoadingManager _instance = default!;

        // Getter without setter
        public static SceneLoadingManager Instance
        {
            // Lazy lookup. It uses the registered instance, else one already in the scene, else a
            // new GameObject with this component added.
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SceneLoadingManager>();

                    if (_instance == null)
                    {
                        _instance = new GameObject("[SceneLoadingManager]").AddComponent<SceneLoadingManager>();
                    }
                }

                return _instance;
            }
        }

        protected void Awake()
        {
            // A second copy, for example one placed in a scene loaded later, destroys itself so
            // the first instance keeps handling loads.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            // Survives single-mode loads of the Loading scene, which would otherwise remove the
            // manager in the middle of its own coroutine.
            DontDestroyOnLoad(gameObject);

            // Marked permanent before subscribing. Both load coroutines call Messenger.Cleanup
            // after a single-mode Loading load, and this object's subscriptions must keep working
            // across loads.
            Messenger.MarkAsPermanent<MessengerEventLoadScene>();
            Messenger.MarkAsPermanent<MessengerEventLoadMap>();
            Messenger.MarkAsPermanent<MessengerEventLoadSceneProgress>();

            Messenger.AddListener<MessengerEventLoadScene>(SceneLoadingManager_LoadScene);
            Messenger.AddListener<MessengerEventLoadMap>(SceneLoadingManager_LoadModMap);

            // Lets the manager react to map scenes that open without going through a message
            // request.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += UnitySceneManager_sceneLoaded;
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventLoadScene>(SceneLoadingManager_LoadScene);
            Messenger.RemoveListener<MessengerEventLoadMap>(SceneLoadingManager_LoadModMap);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= UnitySceneManager_sceneLoaded;
        }

        private void OnApplicationQuit()
        {
            DarkTonic.MasterAudio.MasterAudio.StopEverything();
            DG.Tweening.DOTween.Clear();
        }

        private void UnitySceneManager_sceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Runs for every load, including the additive Loading, MapEssentials and map scenes.
            // Audio is stopped and tweens cleared at each step.
            DarkTonic.MasterAudio.MasterAudio.StopEverything();
            DG.Tweening.DOTween.Clear();

            // While a coroutine is running, the scenes it loads must not start a second map load.
            if (!_isBusyLoadingScene && ShouldLoadModsAndMapEssentials(scene.name))
            {
                ModManager.Instance.RefreshMapModDataItems();

                // SingleOrDefault gives null when no item matches and throws if two items share
                // the scene name.
                var mapDataItem = ModManager.Instance.MapDataItems.SingleOrDefault(x => x.BuildIn.MapDefinition.SceneName == scene.name);

                // Passing the scene name makes the coroutine keep the already-open map scene and
                // add Loading additively.
                StartCoroutine(LoadMapCoroutine(mapDataItem, scene.name));
            }
        }

        #endregion

        #region Messenger Callbacks

        private void SceneLoadingManager_LoadScene(MessengerEventLoadScene arg)
        {
            if (_isBusyLoadingScene)
            {
                Debug.LogError("We are already trying to load another scene - what were you thinking?", this);
                return;
            }

            // Only the scene name is used. IsSceneReload is not read here.
            StartCoroutine(LoadSingleSceneCoroutine(arg.SceneName));
        }

        private void SceneLoadingManager_LoadModMap(MessengerEventLoadMap arg)
        {
            if (_isBusyLoadingScene)
            {
                Debug.LogError("We are already trying to load another scene - what were you thinking?", this);
                return;
            }

            StartCoroutine(LoadMapCoroutine(arg.MapData));
        }
        #endregion

        private IEnumerator LoadSingleSceneCoroutine(string sceneName)
        {
            _isBusyLoadingScene = true;

            // A single-mode load closes every scene except DontDestroyOnLoad objects, so only
            // Loading remains open.
            yield return SceneManager.LoadSceneAsync(_loadingSceneName);

            Messenger.Cleanup();

            _currentLoadedSceneName = sceneName;
            _currentMapData = null;

            if (!SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                // The target is added next to Loading. Unloading Loading afterwards leaves the
                // target as the only scene.
                yield return LoadAndActivateSceneAsync(sceneName);
            }

            yield return SceneManager.UnloadSceneAsync(_loadingSceneName);

            _isBusyLoadingScene = false;
        }

        /// <param name="mapData">Map definition so we can retrieve scene name to load..</param>
        /// <param name="sceneNameToLoad">Scene name to load if switching to Editor scene - only supported if target map is loaded</param>
        private IEnumerator LoadMapCoroutine(MapData mapData, string? sceneNameToLoad = null)
        {
            _isBusyLoadingScene = true;

            _currentMapData = mapData;

            // Example: the sceneLoaded hook fires for an opened map scene. That scene is loaded,
            // so Loading is added alongside it and Cleanup is skipped. A LoadMap message passes no
            // name, so everything is replaced and listeners are cleaned up.
            if (sceneNameToLoad != null && SceneManager.GetSceneByName(sceneNameToLoad).isLoaded)
            {
                yield return SceneManager.LoadSceneAsync(_loadingSceneName, LoadSceneMode.Additive);
            }
            else
            {
                yield return SceneManager.LoadSceneAsync(_loadingSceneName);

                Messenger.Cleanup();
            }
            

            // Timing starts once the Loading scene is up, so it covers the map work but not the
            // loading screen itself.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            #region Load 'MapEssentials' scene for each loading

            // MapEssentials may already be open when the load began from sceneLoaded; it is only
            // loaded if missing.
            if (!SceneManager.GetSceneByName(_mapEssentialsSceneName).isLoaded)
            {
                yield return LoadAndActivateSceneAsync(_mapEssentialsSceneName);
            }

            #endregion

            // If we are in editor we should use hot directories instead of loading them from persistent data path
            if (Application.isEditor)
            {
                yield return ModManager.Instance.RefreshModDirectories();
            }

            #region Unload previous mods marked as dirty
            // Dirty and disabled mods are unloaded before the map definition is resolved, so their
            // content is gone before the map and mods for it load.
            yield return ModManager.Instance.UnloadModsMarkedAsDirty();

            #endregion

            #region Unload disabled mods

            yield return ModManager.Instance.UnloadModsMarkedAsDisabled();

            #endregion

            #region MapDefinition - load

            // This call must set CurrentMapDefinition. The next step dereferences it with the
            // null-forgiving operator.
            yield return ModManager.Instance.LoadAndSetCurrentMapDefinitionAndMapData(mapData);

            #endregion

            #region Load map scene

            // The scene name comes from the resolved definition, not from mapData, and is also
            // stored for GetCurrentSceneName.
            var sceneName = _currentLoadedSceneName = ModManager.Instance.CurrentMapDefinition!.SceneName;

            if (!SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                yield return LoadAndActivateSceneAsync(sceneName);
            }

            #endregion

            #region Load mods

            // If the terms were not accepted, the map still loads but without mods.
            if (GlobalSettings.ModTermsOfUseAccepted)
            {
                yield return ModManager.Instance.LoadModsForMap();
            }
            else
            {
                Debug.LogWarning("No mods will be loaded before the Terms Of Use have been accepted in the Workshop in the MainMenu");
            }
            #endregion

            #region Merge 'map essential' and 'map scene' into a single scene

            // We aggregate both scenes, to reduce the overhead by having GameObjects not constantly searching the scene for components
            if (SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                if (SceneManager.GetSceneByName(_mapEssentialsSceneName).isLoaded)
                {
                    // Moves every MapEssentials object into the map scene, which unloads the
                    // emptied MapEssentials scene. Both scenes must be loaded.
                    SceneManager.MergeScenes(SceneManager.GetSceneByName(_mapEssentialsSceneName), SceneManager.GetSceneByName(sceneName));
                }
            }

            // Objects created after this line go into the map scene. That includes the
            // DynamicGameObjectContainer and the player.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName)); // This only works if source and target scene is loaded
            yield return null;

            #endregion

            #region Init main scene components

            // Progress 0 here only switches the label to this step.
            Messenger.Broadcast(new MessengerEventLoadSceneProgress("Initializing...", 0f));
            yield return null;

            // Runs after the merge and the mod load, so MapEssentials and mod components are
            // included.
            yield return InitializeComponents();
            yield return null;

            #endregion

            #region Move objects from loading scene to target scene

            Messenger.Broadcast(new MessengerEventLoadSceneProgress("Initializing environment...", 0f));
            yield return null;

            // Must run before Loading is unloaded, or the moved objects would be unloaded with it.
            yield return MoveGameObjectsFromLoadingToTargetScene(sceneName);
            yield return null;

            #endregion

            #region Environment customizations and initialization

            // Called even when CurrentMapDefinition is null. The Enviro module refresh still runs
            // in that case.
            AdjustAndModifyBasedOnMapDefinition(ModManager.Instance.CurrentMapDefinition);

            #endregion

            #region Analytics map loaded count

            // Analytics are sent only from builds, not from the editor.
            if (!UnityEngine.Application.isEditor)
            {
                AnalyticsService.Instance.CustomData("map_loaded", new Dictionary<string, object>
                {
                    { "map_name", sceneName }
                });
            }

            #endregion

            #region Player Spawning

            var go = Instantiate(_playerPrefab);
            var player = go.GetComponent<Player>();
            // The player's Start has not run yet when this broadcast fires. The following yield
            // gives it a frame.
            Messenger.Broadcast(new MessengerEventPlayerSpawned(player));
            yield return null;

            #endregion

            #region Notify scene loading completed

            // Player listens for this event to enable its camera and input and to move to the
            // spawn location.
            Messenger.Broadcast(new MessengerEventLoadSceneCompleted(sceneName));
            yield return null;

            #endregion

            yield return SceneManager.UnloadSceneAsync(_loadingSceneName);

            stopWatch.Stop();

            Debug.Log($"Loaded map '{sceneName}' in time: {stopWatch.Elapsed}");

            // Cleared only after Loading is unloaded, so a new request cannot start while Loading
            // is still being removed.
            _isBusyLoadingScene = false;
        }
        
        /// <summary>
        /// Applies the map definition's optional overrides. Any setting without a value leaves the
        /// scene as it is.
        /// </summary>
        private void AdjustAndModifyBasedOnMapDefinition(MapDefinition mapDef)
        {
            if (mapDef != null)
            {
                if (mapDef.GameSettings.ObjectCatcherDepth.HasValue)
                {
                    var objectCatcher = FindObjectOfType<ObjectCatcher>();
                    if (objectCatcher != null)
                    {
                        // Only the catcher's height comes from the definition; X and Z are reset
                        // to 0. Example: a depth of -50 places it at (0, -50, 0).
                        objectCatcher.gameObject.transform.position = new Vector3(0, mapDef.GameSettings.ObjectCatcherDepth.Value, 0);
                    }
                }
            }

            AdjustEnviroBasedOnMapDefinitions(mapDef);
        }

        private void AdjustEnviroBasedOnMapDefinitions(MapDefinition mapDef)
        {
            // A map without an EnviroManager skips every environment step.
            if (EnviroManager.instance == null)
            {
                return;
            }

            // Will go through directories in DataPath from enviroment and populate module references made for clouds
            EnviroManager.instance.Weather.LoadModuleValues();

            if (mapDef != null)
            {
                Debug.Log($"Found 'MapDefinition' for map '{mapDef.MapName}' (Scene name: '{mapDef.SceneName}') adjust environment based on custom settings");

                var enviroInstance = EnviroManager.instance;

                // Each lighting or sky setting is copied only if the definition provides it.
                // Otherwise Enviro keeps its current value.
                if (mapDef.LightingSettings.AmbientIntensityCurve.HasValue) enviroInstance.Lighting.Settings.ambientIntensityCurve = mapDef.LightingSettings.AmbientIntensityCurve.Value;
                if (mapDef.LightingSettings.AmbientSkyColorGradient.HasValue) enviroInstance.Lighting.Settings.ambientSkyColorGradient = mapDef.LightingSettings.AmbientSkyColorGradient.Value;
                if (mapDef.LightingSettings.SunIntensityCurve.HasValue) enviroInstance.Lighting.Settings.sunIntensityCurve = mapDef.LightingSettings.SunIntensityCurve.Value;
                if (mapDef.LightingSettings.MoonIntensityCurve.HasValue) enviroInstance.Lighting.Settings.moonIntensityCurve = mapDef.LightingSettings.MoonIntensityCurve.Value;

                if (mapDef.SkySettings.IntensityCurve.HasValue) enviroInstance.Sky.Settings.intensityCurve = mapDef.SkySettings.IntensityCurve.Value;
                if (mapDef.SkySettings.Intensity.HasValue) enviroInstance.Sky.Settings.intensity = mapDef.SkySettings.Intensity.Value;

                if (mapDef.TimeSettings.StartTimeOfDay.HasValue) EnviroManager.instance.Time.SetTimeOfDay(mapDef.TimeSettings.StartTimeOfDay.Value);

                // When a definition is present, Clear Sky is applied even if the map sets no
                // weather. The previous weather is not kept.
                var startWeather = WeatherPresetType.Clear_Sky; // Default
                if (mapDef.WeatherSettings.StartWeather.HasValue) startWeather = mapDef.WeatherSettings.StartWeather.Value;

                // Maps each enum value to the name of an Enviro weather preset, looked up by
                // string.
                switch (startWeather)
                {
                    case WeatherPresetType.Clear_Sky:
                        EnviroManager.instance.Weather.ChangeWeather("Clear Sky");
                        break;
                    case WeatherPresetType.Cloudy:
                        EnviroManager.instance.Weather.ChangeWeather("Cloudy 1");
                        break;
                    case WeatherPresetType.Foggy:
                        EnviroManager.instance.Weather.ChangeWeather("Foggy");
                        break;
                    case WeatherPresetType.Rain:
                        EnviroManager.instance.Weather.ChangeWeather("Rain");
                        break;
                    case WeatherPresetType.Snow:
                        EnviroManager.instance.Weather.ChangeWeather("Snow");
                        break;
                    default:
                        Debug.LogWarning($"Trying to set weather to unknown type '{startWeather}'");
                        break;
                }
            }

            #region Just a little bit of play with setting options programmatically
            // Runs whether or not a definition was found, so Enviro modules pick up the values set
            // above.
            EnviroManager.instance.Sky.SetupSkybox();
            EnviroManager.instance.Time.UpdateSunAndMoonPosition();
            EnviroManager.instance.Fog.UpdateModule();

            EnviroManager.instance.Audio.CreateAudio();
            EnviroManager.instance.Audio.UpdateModule();

            EnviroManager.instance.Lighting.UpdateModule();
            // Volumetric clouds are optional; the null-conditional skips them when they are
            // absent.
            EnviroManager.instance.VolumetricClouds?.UpdateModule();
            EnviroManager.instance.Weather.UpdateModule();
            EnviroManager.instance.Quality.UpdateModule();

            #endregion
        }

        private void TrySetWeatherOverrides(int enviroWeatherIndex, WeatherSettingPreset weatherPreset)
        {
            if (weatherPreset.WindSpeed.HasValue) EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windSpeed = weatherPreset.WindSpeed.Value;
            if (weatherPreset.WindTurbulence.HasValue) EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windTurbulence = weatherPreset.WindTurbulence.Value;
            if (weatherPreset.WindDirectionX.HasValue) EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windDirectionX = weatherPreset.WindDirectionX.Value;
            if (weatherPreset.WindDirectionY.HasValue) EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].environmentOverride.windDirectionY = weatherPreset.WindDirectionY.Value;

            if (weatherPreset.FogDensity1.HasValue) EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].fogOverride.fogDensity = weatherPreset.FogDensity1.Value;
            if (weatherPreset.FogDensity2.HasValue) EnviroManager.instance.Weather.Settings.weatherTypes[enviroWeatherIndex].fogOverride.fogDensity2 = weatherPreset.FogDensity2.Value;
        }

        /// <summary>
        /// True for every name outside the skip set.
        /// </summary>
        private bool ShouldLoadModsAndMapEssentials(string targetSceneName)
        {
            return !_skipMapEssentialsWrappingAndModLoadingSceneNames.Contains(targetSceneName);
        }

        private IEnumerator MoveGameObjectsFromLoadingToTargetScene(string targetSceneName)
        {
            // The idea is to wrap (p)persistent GameObjects (eg. in loading scene) into a ParentlessGameObject, to then move parentless GameObject into target scene
            GameObject dynamicGameObjectContainer = new GameObject("DynamicGameObjectContainer");
            yield return null;

            var sceneFrom = SceneManager.GetSceneByName(_loadingSceneName);
            var sceneFromGameObjects = sceneFrom.GetRootGameObjects();

            var sceneTo = SceneManager.GetSceneByName(targetSceneName);

            foreach (var gameObject in sceneFromGameObjects)
            {
                // Make an exception eventsystem in loading scene should be kept there, as the eventsystem in the target scene is used for UI interaction
                if (gameObject.name != "Root")
                {
                    // Re-parenting a root object moves it into the container's scene. The
                    // container is then moved to the target scene.
                    gameObject.transform.parent = dynamicGameObjectContainer.transform;
                }
            }

            // Moves the container and all re-parented objects to the target scene, so they survive
            // when Loading is unloaded.
            SceneManager.MoveGameObjectToScene(dynamicGameObjectContainer, sceneTo);

            yield return null;
        }

        private IEnumerator InitializeComponents()
        {
            // Initialize every interface component in scene
            var initalizableComponentsInChildren = FindObjectsOfType<MonoBehaviour>(true).OfType<INeedInitalization>();

            // Components are initialized one at a time. Each yield waits on the value returned by
            // Initialize before the next begins, and the order follows FindObjectsOfType.
            foreach (var component in initalizableComponentsInChildren)
            {
                // Unsure if i should do Initialization Async or not..?
                yield return component.Initialize();
            }
        }

        private IEnumerator LoadAndActivateSceneAsync(string sceneName)
        {
            var asyncOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            // The do-while broadcasts at least once, even if the load has already finished. The
            // last broadcast is from the frame before isDone, so it may not show full progress.
            do
            {
                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Loading '{sceneName}'", asyncOperation.progress));
                yield return null;
            }
            while (!asyncOperation.isDone);
        }

        // This one should *only* be used when loading `UnableToConnect` (because of no internet connection/frequency blocked) from `Splash` scene
        public void LoadSceneWithOutLoadingScreen(string sceneName)
        {
            // Synchronous single-mode load. sceneLoaded still fires, but "UnableToConnect" is in
            // the skip set, so no map load starts.
            SceneManager.LoadScene(sceneName);
        }

        public string GetCurrentSceneName()
        {
            // Holds the last scene set by either coroutine. It is unset until the first load.
            return _currentLoadedSceneName;
        }

        public MapData? GetCurrentMapData()
        {
            return _currentMapData;
        }
    }
}
