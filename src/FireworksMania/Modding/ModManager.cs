/*
 * Finds, loads, unloads and prepares mods and map mods for a single component that lives across
 * scenes, using UMod for loading and mod.io for workshop mods. A usual pass calls
 * RefreshMapModDataItems, which checks for updates, rebuilds the list of mod directories, unloads
 * changed or disabled mods and then rebuilds MapDataItems.
 * LoadAndSetCurrentMapDefinitionAndMapData then selects a map, and LoadModsForMap loads the
 * non-map mods from the directories found earlier. Each loaded host goes through HandleModLoaded,
 * which patches inventory prefabs and registers sounds, and then InitializeModsForMap, which
 * queues inventory items and collects startup prefabs for InstantiateModStartupPrefabs. File
 * watcher threads and the coroutines share _modPathsToReload, so every access to it takes a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Common.Extensions;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Inventory;
using DarkTonic.MasterAudio;
using ModIO;
using UMod;
using UMod.Debugging;
using UMod.Interface;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;

namespace FireworksMania.Modding
{
    /// <summary>
    /// The methods that return IEnumerator are coroutines and do nothing until a caller starts them
    /// or yields them from another coroutine, which is how they are chained here.
    /// </summary>
    public class ModManager : MonoBehaviour
    {
        /// <summary>
        /// Pairs a startup prefab definition with the mod that supplied it, so the instantiation
        /// messages can name the owning mod.
        /// </summary>
        private struct StartupPrefabDefinitionItem
        {
            public StartupPrefabDefinition Definition { get; set; }
            public IModInfo OwnerModInfo { get; set; }
        }

        /// <summary>
        /// Pairs a discovered mod with the URI resolved from its directory; InternalLoadMods uses a
        /// list of these both to check for duplicate names and to feed the batch load.
        /// </summary>
        private struct ModLoadingProgressData
        {
            public ModLoadingData ModLoadingData { get; set; }
            public Uri ModUri { get; set; }
        }

        /// <summary>
        /// A mod found while scanning a directory, kept together with the ModDirectory that can
        /// later resolve its file path.
        /// </summary>
        private struct ModLoadingData
        {
            public ModLoadingData(ModDirectory modDirectory, IModInfo modInfo)
            {
                ModDirectory = modDirectory;
                ModInfo = modInfo;
            }

            public ModDirectory ModDirectory { get; }
            public IModInfo ModInfo { get; }
        }

        /// <summary>
        /// Set by LoadAndSetCurrentMapDefinitionAndMapData; the definition comes either from a
        /// built-in map or from the assets of the loaded map mod.
        /// </summary>
        public MapData CurrentMapData { get; private set; }
        public MapDefinition CurrentMapDefinition { get; private set; }

        /// <summary>
        /// Finds the scene's ModManager on first use and caches it. If no ModManager exists, it
        /// logs a warning and returns null. Awake overwrites the cache when the component wakes.
        /// </summary>
        public static ModManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ModManager>();

                    if (_instance == null)
                    {
                        Debug.LogWarning($"Unable to find gameobject of type 'ModManager'");
                    }
                }

                return _instance;
            }
        }

        [Header("General")]
        [SerializeField]
        private DynamicSoundGroupCreator _dynamicSoundGroupCreatorReferenceForInstancing;

        [SerializeField]
        private AudioMixerGroup _fireworksAudioMixerGroup;

        /// <summary>
        /// Mod materials whose names match an entry here are swapped for that entry when prefabs
        /// are patched. The names must be unique, because ToDictionary in
        /// InitializeModToolMaterialsToMap throws on a duplicate key.
        /// </summary>
        [SerializeField]
        private Material[] _modToolMaterialsToReplace = Array.Empty<Material>();

        private Dictionary<string, Material> _modToolMaterialsToReplaceAsDictionary;

        /// <summary>
        /// Maps shipped with the game; they come first in MapDataItems and need no mod loading.
        /// </summary>
        [SerializeField]
        private MapDefinition[] _buildInMapDefinitions;

        [Header("Localization")]
        [SerializeField]
        private LocalizedString _checkingForUpdatesLocalizedString;

        /// <summary>
        /// Cached text of the localized string above. The StringChanged handler from
        /// InitializeLocalizedStrings keeps it current, and CheckForModUpdates reads it for
        /// progress messages.
        /// </summary>
        private string _checkingForUpdatesString;

        [SerializeField]
        private LocalizedString _downloadingModUpdateLocalizedString;

        private string _downloadingModUpdateString;

        #region Private Vars

        /// <summary>
        /// Directories scanned by LoadModsForMap. RefreshModDirectories rebuilds this list with the
        /// local mod folder first, followed by the existing install folders of enabled mod.io mods.
        /// </summary>
        private List<string> _modDirectories = new List<string>();
        /// <summary>
        /// Filled by InitializeModsForMap and emptied by InstantiateModStartupPrefabs after it has
        /// instantiated every entry.
        /// </summary>
        private List<StartupPrefabDefinitionItem> _startupPrefabDefinitionItemsToInstantiate = new List<StartupPrefabDefinitionItem>();
        /// <summary>
        /// Tag that marks a mod.io mod as a map; RefreshMapModDataItems only looks at profiles that
        /// carry it.
        /// </summary>
        private const string _modIOMapTagName = "Map";

        /// <summary>
        /// One watcher per watched root, kept here so OnDestroy can dispose them.
        /// </summary>
        private List<FileSystemWatcher> _modFileWatchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Full paths of .mod files reported by the file watchers. Watcher events arrive on worker
        /// threads, so every read and write happens inside a lock on this set.
        /// </summary>
        private HashSet<string> _modPathsToReload = new HashSet<string>();
        private static ModManager _instance;

        #endregion

        #region Public props

        /// <summary>
        /// Awake replaces this with a deferred query over the built-in maps, and
        /// RefreshMapModDataItems later replaces it with a concrete list.
        /// </summary>
        public IEnumerable<MapData> MapDataItems { get; private set; } = new List<MapData>();

        #endregion

        #region Private methods

        /// <summary>
        /// Only one instance is kept: a second ModManager destroys its own GameObject before doing
        /// any setup, and the first one survives scene loads. The material dictionary is built
        /// here, before any mod can be loaded, because HandleModLoaded reads it.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning($"Destroying ModManager instance... this shouldn't happen really as there should be only one", this);
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
            UserDataStorage.SetActiveUser<string>(null, null);

            InitializeModToolMaterialsToMap();
            InitializeFileSystemWatchers();
            InitializeMapDefinitions();
            InitializeLocalizedStrings();
        }

        /// <summary>
        /// Subscribes to StringChanged so the cached strings follow argument refreshes. If the
        /// first localized string is missing, the method returns before it checks or subscribes the
        /// second one, which leaves both cached strings null.
        /// </summary>
        private void InitializeLocalizedStrings()
        {
            if (_checkingForUpdatesLocalizedString == null)
            {
                Debug.LogError($"LocalizedString '{nameof(_checkingForUpdatesLocalizedString)}' is null");
                return;
            }

            if (_downloadingModUpdateLocalizedString == null)
            {
                Debug.LogError($"LocalizedString '{nameof(_downloadingModUpdateLocalizedString)}' is null");
                return;
            }

            _checkingForUpdatesLocalizedString.StringChanged += value => _checkingForUpdatesString = value;
            _downloadingModUpdateLocalizedString.StringChanged += value => _downloadingModUpdateString = value;
        }

        private void OnDestroy()
        {
            // A FileSystemWatcher keeps raising events until it is disposed, so each watcher is
            // released when the manager is destroyed.
            foreach (var modFileWatcher in _modFileWatchers)
            {
                modFileWatcher?.Dispose();
            }
        }

        private void InitializeFileSystemWatchers()
        {
            // The local mod folder and the mod.io installation folder are both watched.
            // CreateFileWatcher creates a missing folder first, because FileSystemWatcher rejects
            // a path that does not exist.
            _modFileWatchers.Add(CreateFileWatcher(GetLocalModDirectory()));
            _modFileWatchers.Add(CreateFileWatcher(DataStorage.INSTALLATION_DIRECTORY));
        }

        /// <summary>
        /// Watches every .mod file under the root, subdirectories included. Creating, changing or
        /// deleting a file marks its path for reload. A rename is only logged, so the rename event
        /// itself queues nothing.
        /// </summary>
        private FileSystemWatcher CreateFileWatcher(string rootDirectoryPath)
        {
            if (!Directory.Exists(rootDirectoryPath))
            {
                Directory.CreateDirectory(rootDirectoryPath);
            }

            var fileWatcher = new FileSystemWatcher
            {
                Path = rootDirectoryPath,
                NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size,
                Filter = "*.mod"
            };

            fileWatcher.Renamed += ModFileWatcher_Renamed;
            fileWatcher.Changed += ModFileWatcher_Changed;
            fileWatcher.Created += ModFileWatcher_Changed;
            fileWatcher.Deleted += ModFileWatcher_Changed;
            fileWatcher.Error += ModFileWatcher_Error;
            fileWatcher.IncludeSubdirectories = true;
            fileWatcher.EnableRaisingEvents = true;

            return fileWatcher;
        }

        private void InitializeMapDefinitions()
        {
            // Select is deferred, so each time MapDataItems is enumerated before the first
            // refresh, it builds new MapData objects from the built-in definitions.
            MapDataItems = _buildInMapDefinitions.Select(x => new MapData(new BuildInMapData(x)));
        }

        private void ModFileWatcher_Error(object sender, ErrorEventArgs e)
        {
            Debug.LogError($"Detected ModFileWatcher Error: '{e}'");
        }

        /// <summary>
        /// Runs on a watcher thread, not the main thread, so it only records the path. The unload
        /// happens later in UnloadModsMarkedAsDirty, during the next map refresh. The set holds
        /// each path once, so a file that changes several times produces one entry.
        /// </summary>
        private void ModFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (string.IsNullOrEmpty(e.FullPath))
            {
                return;
            }

            Debug.LogWarning($"Detected mod file change. Reloading mod on next map load - '{e.FullPath}'");

            lock (_modPathsToReload)
            {
                if (!_modPathsToReload.Contains(e.FullPath))
                {
                    _modPathsToReload.Add(e.FullPath);
                }
            }
        }

        /// <summary>
        /// Only logs; neither the old path nor the new one is queued for reload here.
        /// </summary>
        private void ModFileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            Debug.LogWarning($"Detected mod file renamed Old: '{e.OldFullPath}', New: '{e.FullPath}'");
        }

        private void InitializeModToolMaterialsToMap()
        {
            _modToolMaterialsToReplaceAsDictionary = _modToolMaterialsToReplace.ToDictionary(
                x => x.name,
                x => x
            );
        }

        /// <summary>
        /// Asks mod.io for the profiles of the enabled mods and rebuilds _modDirectories from them.
        /// The callbacks set a local flag that the coroutine waits on, so a caller that yields this
        /// method resumes only once the list is ready. On a request error the previous list stays
        /// as it was, because Clear only runs in the success callback.
        /// </summary>
        public IEnumerator RefreshModDirectories()
        {
            var done = false;

            ModIO.ModManager.GetModProfiles(
                LocalUser.EnabledModIds,
                modProfiles =>
                {
                    _modDirectories.Clear();
                    _modDirectories.Add(GetLocalModDirectory());

                    foreach (var modProfile in modProfiles)
                    {
                        // NormalizePath removes trailing separators. This keeps the entry in the
                        // same form as the Path.GetDirectoryName output that
                        // UnloadModsMarkedAsDisabled compares it with.
                        var modInstallDirectoryPath = NormalizePath(ModIO.ModManager.GetModInstallDirectory(modProfile.id, modProfile.currentBuild.id));

                        // A subscribed mod whose install folder is missing is left out and logged,
                        // so nothing is loaded from it in this pass.
                        if (Directory.Exists(modInstallDirectoryPath))
                        {
                            _modDirectories.Add(modInstallDirectoryPath);
                        }
                        else
                        {
                            Debug.LogWarning($"Installation directory '{modInstallDirectoryPath}' for mod '{modProfile.name}' ({modProfile.id}) does not exists - try resubscribe to force redownload");
                        }
                    }

                    done = true;
                },
                webRequestError =>
                {
                    Debug.LogError(webRequestError);
                    done = true;
                });

            yield return new WaitWhile(() => done == false);
        }

        /// <summary>
        /// For each enabled mod.io mod, it reports a check message and starts an update download
        /// unless one is already active. It then reports download progress until the download
        /// finishes. Mods are handled one at a time, and the next one starts only after the
        /// previous download is done or has failed.
        /// </summary>
        public IEnumerator CheckForModUpdates()
        {
            var isDoneModProfiles = false;
            var installedModProfiles = new List<ModProfile>();
            ModIO.ModManager.GetModProfiles(
                LocalUser.EnabledModIds,
                modProfiles =>
                {
                    installedModProfiles.AddRange(modProfiles);
                    isDoneModProfiles = true;
                },
                webRequestError =>
                {
                    Debug.LogError(webRequestError);
                    isDoneModProfiles = true;
                });

            yield return new WaitWhile(() => isDoneModProfiles == false);

            foreach (var modProfile in installedModProfiles)
            {
                var isDoneUpdatingModProfile = false;

                // Both localized strings get the mod's name and current build version as
                // arguments. RefreshString formats them again, and the StringChanged handlers copy
                // the result into the cached fields used in the broadcasts.
                _checkingForUpdatesLocalizedString.Arguments = new object[] { new { modProfile.name, version = modProfile.currentBuild.version } };
                _checkingForUpdatesLocalizedString.RefreshString();

                _downloadingModUpdateLocalizedString.Arguments = new object[] { new { modProfile.name, version = modProfile.currentBuild.version } };
                _downloadingModUpdateLocalizedString.RefreshString();

                Messenger.Broadcast(new MessengerEventModLoadingProgress(_checkingForUpdatesString, 0.5f));

                Debug.Log($"Checking for updates '{modProfile.name}' ({modProfile.currentBuild.version})");
                yield return null;

                // If a download for this build is already running, it is reused rather than
                // started a second time.
                var existingFileDownloadInfo = DownloadClient.GetActiveModBinaryDownload(modProfile.id, modProfile.currentBuild.id);
                if (existingFileDownloadInfo == null)
                {
                    ModIO.ModManager.DownloadAndUpdateMod(
                        modProfile.id,
                        () => isDoneUpdatingModProfile = true,
                        webError =>
                        {
                            isDoneUpdatingModProfile = true;
                            Debug.LogError($"Download failed for '{modProfile.name}': {webError}");
                        });

                    // The download started above may not be registered at once, so this loop polls
                    // each frame until a download appears or the callback reports success or
                    // failure. If the callback finishes first and no download was ever seen, the
                    // progress loop below is skipped.
                    while (existingFileDownloadInfo == null)
                    {
                        existingFileDownloadInfo = DownloadClient.GetActiveModBinaryDownload(modProfile.id, modProfile.currentBuild.id);

                        if (existingFileDownloadInfo != null || isDoneUpdatingModProfile)
                        {
                            break;
                        }

                        yield return null;
                    }
                }

                if (existingFileDownloadInfo != null)
                {
                    // Progress comes from the underlying UnityWebRequest, as a value from 0 to 1.
                    while (!existingFileDownloadInfo.isDone)
                    {
                        Messenger.Broadcast(new MessengerEventModLoadingProgress(_downloadingModUpdateString, existingFileDownloadInfo.request.downloadProgress));
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Turns an absolute path or file URI into a full local path with no trailing separators.
        /// For example, a path ending in "Mods/123/" becomes one ending in "Mods\123" on Windows.
        /// The Uri constructor throws on a relative path, so callers must pass an absolute one.
        /// </summary>
        private string NormalizePath(string path)
        {
            return Path.GetFullPath(new Uri(path).LocalPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Selects the map to play. It unloads other map mods, records the MapData, and then sets
        /// CurrentMapDefinition from the built-in definition or by loading the map's mod. The
        /// sources are checked in the order BuildIn, LocalMod, ModIoMod, and only the first
        /// non-null one is used. If the mod load fails or has no MapDefinition,
        /// CurrentMapDefinition keeps its previous value.
        /// </summary>
        public IEnumerator LoadAndSetCurrentMapDefinitionAndMapData(MapData mapData)
        {
            TryUnloadOtherMapMods(mapData);

            CurrentMapData = mapData;

            if (mapData.BuildIn != null)
            {
                CurrentMapDefinition = mapData.BuildIn.MapDefinition;
            }
            else if (mapData.LocalMod != null)
            {
                yield return LoadAndSetCurrentMapDefinition(mapData.LocalMod.ModInfo, mapData.LocalMod.ModPath);
            }
            else if (mapData.ModIoMod != null)
            {
                yield return LoadAndSetCurrentMapDefinition(mapData.ModIoMod.ModInfo, mapData.ModIoMod.ModPath);
            }
        }

        /// <summary>
        /// Unloads every loaded host whose mod belongs to a map listed in MapDataItems, except the
        /// mod behind the map being selected. Hosts of normal mods never appear in the identifier
        /// set, so they stay loaded. When the selected map is built in, modInfo is null and every
        /// loaded map mod is unloaded.
        /// </summary>
        private void TryUnloadOtherMapMods(MapData currentMapData)
        {
            var modIdentifiersInUse = MapDataItems
                .Where(x => x.GetModInfo() != null)
                .Select(x => x.GetModInfo().GetModUniqueIdentifier().FriendlyIdentifier)
                .ToHashSet();

            var modHosts = UMod.ModHost.AllLoadedModHosts;
            var modInfo = currentMapData.GetModInfo();
            for (var i = 0; i < modHosts.Length; i++)
            {
                var modHost = modHosts[i];

                if (!modIdentifiersInUse.Contains(modHost.CurrentMod.GetModUniqueIdentifier().FriendlyIdentifier))
                {
                    continue;
                }

                if (modInfo == null || modInfo.GetModUniqueIdentifier().FriendlyIdentifier != modHost.CurrentMod.GetModUniqueIdentifier().FriendlyIdentifier)
                {
                    Debug.Log($"Unloading map mod '{modHost.CurrentMod.NameInfo.ModName}'");
                    modHost.UnloadMod(true);
                }
            }
        }

        /// <summary>
        /// Builds the Mods folder path under Application.persistentDataPath and creates the folder
        /// if needed, so callers can always scan or watch it.
        /// </summary>
        private string GetLocalModDirectory()
        {
            var localModDirectory = Application.persistentDataPath + "/Mods";
            if (!Directory.Exists(localModDirectory))
            {
                Directory.CreateDirectory(localModDirectory);
            }

            return localModDirectory;
        }

        /// <summary>
        /// Instantiates the collected startup prefabs in ascending SortOrder. OrderBy is stable, so
        /// prefabs with equal SortOrder keep the order in which their mods were initialized.
        /// Progress is (i + 1) / total, so four prefabs report 0.25, 0.5, 0.75 and 1. With no
        /// prefabs the loop never runs, so the division is never reached.
        /// </summary>
        private IEnumerator InstantiateModStartupPrefabs()
        {
            var orderedListOfStartupPrefabs = _startupPrefabDefinitionItemsToInstantiate.OrderBy(x => x.Definition.SortOrder).ToArray();

            var totalCount = orderedListOfStartupPrefabs.Count();
            for (var i = 0; i < totalCount; i++)
            {
                var progressValue = (float)(i + 1) / totalCount;
                var startUpPrefabDefItem = orderedListOfStartupPrefabs[i];

                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Instansiating '{startUpPrefabDefItem.Definition.PrefabGameObject.name}' from mod '{startUpPrefabDefItem.OwnerModInfo.NameInfo.ModName}' - ({i + 1}/{totalCount})", progressValue));
                Debug.Log($"Instansiating '{startUpPrefabDefItem.Definition.PrefabGameObject.name}' from mod '{startUpPrefabDefItem.OwnerModInfo.NameInfo.ModName}' with SortOrder = {startUpPrefabDefItem.Definition.SortOrder}");
                // A frame passes after each message and after each instantiation, so the loading
                // screen can update between prefabs.
                yield return null;

                Instantiate(startUpPrefabDefItem.Definition.PrefabGameObject);
                yield return null;
            }

            yield return null;

            // Clearing the list here means the next map load starts empty instead of instantiating
            // the same prefabs again.
            _startupPrefabDefinitionItemsToInstantiate.Clear();
        }

        /// <summary>
        /// Rebuilds MapDataItems from three sources: built-in maps, mod.io maps and local map mods.
        /// Mod sources are scanned only after the mod terms of use have been accepted; until then
        /// only built-in maps are listed. MapDataItems is replaced only at the very end, so readers
        /// see the old list until the whole refresh has finished.
        /// </summary>
        public IEnumerator RefreshMapModDataItems()
        {
            var buildinMapModDataItems = new List<MapData>();
            var modIoMapModDataItems = new List<MapData>();
            var localMapModDataItems = new List<MapData>();

            Messenger.Broadcast(new MessengerEventModLoadingProgress("Finding buildin maps", 0.2f));
            yield return null;

            foreach (var buildInMap in _buildInMapDefinitions)
            {
                buildinMapModDataItems.Add(new MapData(new BuildInMapData(buildInMap)));
            }

            if (GlobalSettings.ModTermsOfUseAccepted)
            {
                Messenger.Broadcast(new MessengerEventModLoadingProgress("Finding workshop mod maps", 0.5f));
                yield return null;

                // UnloadModsMarkedAsDisabled compares the loaded hosts against _modDirectories, so
                // RefreshModDirectories has to run before it.
                yield return CheckForModUpdates();
                yield return RefreshModDirectories();
                yield return UnloadModsMarkedAsDirty();
                yield return UnloadModsMarkedAsDisabled();

                var isDoneLoadingModIoModProfiles = false;
                ModIO.ModManager.GetModProfiles(
                    LocalUser.EnabledModIds,
                    modProfiles =>
                    {
                        foreach (var modProfile in modProfiles)
                        {
                            if (modProfile.tagNames.Contains(_modIOMapTagName))
                            {
                                var modInstallPath = ModIO.ModManager.GetModInstallDirectory(modProfile.id, modProfile.currentBuild.id);

                                if (Directory.Exists(modInstallPath))
                                {
                                    var modLoadingData = FindModLoadingData(modInstallPath, ModLoadingDataType.OnlyMapMods).ToList();

                                    // A workshop map is listed only if its install folder holds
                                    // exactly one .mod file that contains maps. Zero or several
                                    // such files lead to the same warning, and the map is left
                                    // out.
                                    if (modLoadingData.Any() && modLoadingData.Count == 1)
                                    {
                                        var loadingData = modLoadingData.Single();
                                        var modPath = loadingData.ModDirectory.GetModPath(loadingData.ModInfo.GetModUniqueIdentifier());
                                        modIoMapModDataItems.Add(new MapData(new ModIoModMapData(modProfile, loadingData.ModInfo, modPath)));
                                    }
                                    else
                                    {
                                        Debug.LogWarning($"Unable to load workshop mod '{modProfile.name}' as it is marked as a '{_modIOMapTagName}' and contains multiple .mod files. Only a single .mod file is allowed.");
                                    }
                                }
                            }
                        }

                        isDoneLoadingModIoModProfiles = true;
                    },
                    webRequestError =>
                    {
                        Debug.LogError(webRequestError);
                        isDoneLoadingModIoModProfiles = true;
                    });

                // The mod.io callbacks only set a flag; this wait makes sure the list is not
                // sorted or read before they have run.
                yield return new WaitUntil(() => isDoneLoadingModIoModProfiles);
                // Workshop maps are sorted by profile name and local maps by mod name. The final
                // list puts built-in maps first, then workshop maps, then local maps.
                modIoMapModDataItems = modIoMapModDataItems.OrderBy(x => x.ModIoMod.ModProfile.name).ToList();

                Messenger.Broadcast(new MessengerEventModLoadingProgress("Finding local mod maps", 0.8f));
                yield return null;

                // Local map mods need no profile or tag; every mod in the local folder whose
                // content mask includes maps is listed.
                var localModLoadingData = FindModLoadingData(GetLocalModDirectory(), ModLoadingDataType.OnlyMapMods);
                foreach (var loadingData in localModLoadingData)
                {
                    var modPath = loadingData.ModDirectory.GetModPath(loadingData.ModInfo.GetModUniqueIdentifier());
                    localMapModDataItems.Add(new MapData(new LocalModMapData(loadingData.ModInfo, modPath)));
                }

                localMapModDataItems = localMapModDataItems.OrderBy(x => x.LocalMod.ModInfo.NameInfo.ModName).ToList();
            }
            else
            {
                Debug.LogWarning($"No mods will be loaded before the Terms Of Use have been accepted in the Workshop in the MainMenu");
            }

            var foundMapModDataItems = new List<MapData>();
            foundMapModDataItems.AddRange(buildinMapModDataItems);
            foundMapModDataItems.AddRange(modIoMapModDataItems);
            foundMapModDataItems.AddRange(localMapModDataItems);

            Messenger.Broadcast(new MessengerEventModLoadingProgress($"Found {foundMapModDataItems.Count} maps in total", 1f));
            yield return null;

            MapDataItems = foundMapModDataItems;
        }

        /// <summary>
        /// Loads a single map mod and runs it through the same HandleModLoaded and
        /// InitializeModsForMap steps as normal mods. It then scans the mod's .asset files for a
        /// MapDefinition. If several are found, the last one enumerated wins; if none is found,
        /// CurrentMapDefinition stays unchanged. Load failures are only logged.
        /// </summary>
        private IEnumerator LoadAndSetCurrentMapDefinition(IModInfo modInfo, Uri modPath)
        {
            Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Loading map mod '{modInfo.NameInfo.ModName}' ({modInfo.NameInfo.ModVersion})", 0.2f));
            yield return null;

            var asyncResult = UMod.Mod.LoadAsync(modPath, true);
            yield return asyncResult;

            if (asyncResult.IsSuccessful)
            {
                var modHost = asyncResult.Result;

                if (modHost.IsModLoaded)
                {
                    Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Loading map mod '{modInfo.NameInfo.ModName}' ({modInfo.NameInfo.ModVersion})", 0.5f));

                    HandleModLoaded(modHost);

                    // Wrapping the host in a one-element array lets the shared initialization step
                    // queue its inventory items and startup prefabs.
                    yield return InitializeModsForMap(new[] { modHost });

                    foreach (var modAsset in modHost.Assets.FindAllWithExtension(".asset"))
                    {
                        if (modAsset.AssetObject is MapDefinition mapDefinition)
                        {
                            CurrentMapDefinition = mapDefinition;
                        }
                    }

                    Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Loading map mod '{modInfo.NameInfo.ModName}' ({modInfo.NameInfo.ModVersion})", 1f));
                    Debug.Log($"Loaded map mod '{modHost.CurrentMod.NameInfo.ModName}' (Author: '{modHost.CurrentMod.ModAuthor}', ModToolVersion: '{modHost.CurrentMod.ModToolsVersion}', ModVersion: '{modHost.CurrentMod.NameInfo.ModVersion}', UMod Version: '{modHost.CurrentMod.ModCoreVersion}', ModUnityVersion: '{modHost.CurrentMod.ModUnityVersion}')");
                }
                else
                {
                    Debug.LogError($"Oops, map mod is not loaded for some reason '{modInfo.NameInfo.ModName}' (Author: '{modInfo.ModAuthor}', ModToolVersion: '{modInfo.ModToolsVersion}', ModVersion: '{modInfo.NameInfo.ModVersion}', UMod Version: '{modInfo.ModCoreVersion}', ModUnityVersion: '{modInfo.ModUnityVersion}'). Error information: '{modHost?.LoadResult?.Error.ToString()}'");
                }
            }
            else
            {
                Debug.LogError($"Oops, something went wrong while loading mod '{modInfo.NameInfo.ModName}' (Author: '{modInfo.ModAuthor}', ModToolVersion: '{modInfo.ModToolsVersion}', ModVersion: '{modInfo.NameInfo.ModVersion}', UMod Version: '{modInfo.ModCoreVersion}', ModUnityVersion: '{modInfo.ModUnityVersion}').");
            }
        }

        /// <summary>
        /// Unloads hosts whose .mod file changed on disk, so the next load reads the new file. The
        /// paths are copied under the lock and then processed without it, so watcher events are not
        /// blocked while hosts unload. At the end only the copied paths are removed, so a path
        /// reported while this coroutine runs stays queued for the next run.
        /// </summary>
        public IEnumerator UnloadModsMarkedAsDirty()
        {
            var modHostDictionary = ModHost.AllModHosts.ToDictionary(x => x.CurrentModPath, x => x);
            string[] modPathsToReload;
            lock (_modPathsToReload)
            {
                modPathsToReload = _modPathsToReload.ToArray();
            }

            foreach (var modPath in modPathsToReload)
            {
                if (string.IsNullOrEmpty(modPath))
                {
                    continue;
                }

                // The watcher path is turned into a Uri to match the host keys. A changed file
                // with no loaded host is simply dropped from the queue at the end.
                if (modHostDictionary.TryGetValue(new Uri(modPath), out var modHost))
                {
                    Debug.Log($"Unloading mod '{modHost.CurrentMod.NameInfo.ModName}' due to detected changes ('{modPath}')");
                    modHost.UnloadMod(true);
                    yield return null;
                }
            }

            lock (_modPathsToReload)
            {
                _modPathsToReload.ExceptWith(modPathsToReload);
            }
        }

        /// <summary>
        /// Unloads every host whose mod file lies outside the directories from the last
        /// RefreshModDirectories, which covers mods that are no longer enabled. The check is an
        /// exact string match between the file's parent directory and each listed full path, so
        /// only mod files directly inside a listed directory are kept.
        /// </summary>
        public IEnumerator UnloadModsMarkedAsDisabled()
        {
            var allModHosts = ModHost.AllModHosts;

            var allModDirectories = _modDirectories
                .Select(x => new DirectoryInfo(x).FullName)
                .ToHashSet();

            foreach (var modHost in allModHosts)
            {
                var directoryPath = Path.GetDirectoryName(modHost.CurrentModPath.OriginalString);

                if (allModDirectories.Contains(directoryPath))
                {
                    continue;
                }

                Debug.Log($"Unloading mod '{modHost.CurrentMod.NameInfo.ModName}' as it is marked as Disabled ('{modHost.CurrentModPath.AbsolutePath}')");
                modHost.UnloadMod(true);
            }

            yield return null;
        }

        /// <summary>
        /// Loads every non-map mod from _modDirectories, so RefreshModDirectories must have run
        /// first; with an empty list it does nothing. After loading, initialization runs over every
        /// loaded host, including any map mod loaded earlier, and then the startup prefabs are
        /// instantiated.
        /// </summary>
        public IEnumerator LoadModsForMap()
        {
            if (!_modDirectories.Any())
            {
                yield break;
            }

            var foundModLoadingDataList = FindModLoadingData(_modDirectories, ModLoadingDataType.OnlyNormalMods);

            yield return InternalLoadMods(foundModLoadingDataList, modHost =>
            {
                HandleModLoaded(modHost);
            });

            yield return InitializeModsForMap(ModHost.AllLoadedModHosts);
            yield return InstantiateModStartupPrefabs();

            // Runs last, so the hosts loaded in this pass also have their debug receivers switched
            // off.
            DisableUModDebugUILoggers();
        }

        /// <summary>
        /// Turns off the UMod debug receiver on each loaded host when that receiver is a
        /// MonoBehaviour; hosts without one are skipped.
        /// </summary>
        private void DisableUModDebugUILoggers()
        {
            foreach (var modHost in ModHost.AllLoadedModHosts)
            {
                if (modHost.GetComponent<IModDebugReceiver>() is MonoBehaviour modDebugComponent)
                {
                    modDebugComponent.enabled = false;
                }
            }
        }

        /// <summary>
        /// Prepares a list of mods, loads them in one batch and sets them up. Entries whose path
        /// cannot be resolved are skipped, and so are entries whose mod name already appeared
        /// earlier in the list, so of two mods with the same name the first one found wins. Mods
        /// already loaded under the same name and version are left out of the batch, and only hosts
        /// returned by the batch reach OnModHostLoaded.
        /// </summary>
        private IEnumerator InternalLoadMods(List<ModLoadingData> foundModLoadingDataList, Action<ModHost> OnModHostLoaded = null)
        {
            var foundTotalModCount = foundModLoadingDataList.Count();

            var modLoadingProgressList = new List<ModLoadingProgressData>();

            for (var i = 0; i < foundTotalModCount; i++)
            {
                var modLoadingInfo = foundModLoadingDataList[i];
                var modUri = modLoadingInfo.ModDirectory.GetModPath(modLoadingInfo.ModInfo.GetModUniqueIdentifier());

                if (modUri == null)
                {
                    Debug.LogError($"Failed to load mod '{modLoadingInfo.ModInfo}': Could not resolve the mod path via ModDirectory");
                    continue;
                }

                if (modLoadingProgressList.Any(x => x.ModLoadingData.ModInfo.NameInfo.ModName == modLoadingInfo.ModInfo.NameInfo.ModName))
                {
                    Debug.LogWarning($"Skipped loading mod '{modLoadingInfo.ModInfo.NameInfo.ModName}' (Author: '{modLoadingInfo.ModInfo.ModAuthor}', ModToolVersion: '{modLoadingInfo.ModInfo.ModToolsVersion}', ModVersion: '{modLoadingInfo.ModInfo.NameInfo.ModVersion}', UMod Version: '{modLoadingInfo.ModInfo.ModCoreVersion}', ModUnityVersion: '{modLoadingInfo.ModInfo.ModUnityVersion}', ModPath: '{modUri.AbsolutePath}')");
                    continue;
                }

                modLoadingProgressList.Add(new ModLoadingProgressData { ModLoadingData = modLoadingInfo, ModUri = modUri });

                // Progress uses the position in the full list, so skipped entries still advance
                // it: with five entries, the third reports 3 / 5 = 0.6.
                var progressValue = (float)(i + 1) / foundTotalModCount;
                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Preparing mod '{modLoadingInfo.ModInfo.NameInfo.ModName}' ({modLoadingInfo.ModInfo.NameInfo.ModVersion}) - ({i + 1}/{foundTotalModCount})", progressValue));
                Messenger.Broadcast(new MessengerEventModLoadingProgress($"Preparing mod '{modLoadingInfo.ModInfo.NameInfo.ModName}' ({modLoadingInfo.ModInfo.NameInfo.ModVersion}) - ({i + 1}/{foundTotalModCount})", progressValue));

                yield return null;
            }

            // A mod already loaded under the same name and version is not loaded again.
            var modLoadingProgressListUris = modLoadingProgressList
                .Where(x =>
                {
                    var loadedMod = UMod.Mod.GetLoadedMod(x.ModLoadingData.ModInfo.NameInfo.ModName, x.ModLoadingData.ModInfo.NameInfo.ModVersion);
                    return loadedMod == null || loadedMod.IsModLoaded == false;
                })
                .Select(x => x.ModUri)
                .ToArray();

            var totalLoadOperationCount = modLoadingProgressList.Count;
            var loadingProgressOperation = UMod.Mod.LoadBatchAsync(modLoadingProgressListUris, true);

            while (!loadingProgressOperation.IsDone)
            {
                // The same batch progress goes to both the scene-load and the mod-loading progress
                // messages.
                Messenger.Broadcast(new MessengerEventLoadSceneProgress("Loading mods...", loadingProgressOperation.Progress));
                Messenger.Broadcast(new MessengerEventModLoadingProgress("Loading mods...", loadingProgressOperation.Progress));
                yield return null;
            }

            yield return null;

            var allLoadedHosts = loadingProgressOperation.Result;
            var totalLoadedModsCount = allLoadedHosts.Count();

            for (var i = 0; i < totalLoadedModsCount; i++)
            {
                var progressValue = (float)(i + 1) / totalLoadedModsCount;
                var modHost = allLoadedHosts[i];

                if (modHost.IsModLoaded)
                {
                    Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Setup mod '{modHost.CurrentMod.NameInfo.ModName}' ({modHost.CurrentMod.NameInfo.ModVersion}) - ({i + 1}/{totalLoadOperationCount})", progressValue));
                    Messenger.Broadcast(new MessengerEventModLoadingProgress($"Setup mod '{modHost.CurrentMod.NameInfo.ModName}' ({modHost.CurrentMod.NameInfo.ModVersion}) - ({i + 1}/{totalLoadOperationCount})", progressValue));
                    yield return null;

                    // Only hosts that actually loaded are handed to the callback; failed loads are
                    // passed over without a message here.
                    OnModHostLoaded?.Invoke(modHost);
                }
            }
        }

        /// <summary>
        /// Filters for FindModLoadingData. All keeps every mod, OnlyMapMods keeps mods whose
        /// content mask has ContainsMaps, and OnlyNormalMods keeps mods without it.
        /// </summary>
        private enum ModLoadingDataType
        {
            All,
            OnlyMapMods,
            OnlyNormalMods
        }

        /// <summary>
        /// Overload that scans a single directory.
        /// </summary>
        private List<ModLoadingData> FindModLoadingData(string modDirectory, ModLoadingDataType type)
        {
            return FindModLoadingData(new List<string> { modDirectory }, type);
        }

        /// <summary>
        /// Scans each existing directory with a ModDirectory and keeps the mods that match the
        /// filter. Missing directories are skipped, so the result is empty when none of them exist.
        /// Each entry keeps its ModDirectory so the mod path can be resolved later.
        /// </summary>
        private List<ModLoadingData> FindModLoadingData(IList<string> modDirectories, ModLoadingDataType type)
        {
            var foundModLoadingDataList = new List<ModLoadingData>();

            foreach (var modDirectory in modDirectories)
            {
                if (!Directory.Exists(modDirectory))
                {
                    continue;
                }

                var modDirectoryObj = new ModDirectory(modDirectory);

                foreach (var availableMod in modDirectoryObj.GetMods())
                {
                    if (type == ModLoadingDataType.All)
                    {
                        foundModLoadingDataList.Add(new ModLoadingData(modDirectoryObj, availableMod));
                    }
                    else
                    {
                        var containsMaps = (availableMod.GetModContentMask() & ModContentMask.ContainsMaps) != 0;
                        if (type == ModLoadingDataType.OnlyMapMods && containsMaps == true)
                        {
                            foundModLoadingDataList.Add(new ModLoadingData(modDirectoryObj, availableMod));
                        }
                        else if (type == ModLoadingDataType.OnlyNormalMods && containsMaps == false)
                        {
                            foundModLoadingDataList.Add(new ModLoadingData(modDirectoryObj, availableMod));
                        }
                    }
                }
            }

            return foundModLoadingDataList;
        }

        /// <summary>
        /// For each host, it queues every inventory definition with InventoryManager and collects
        /// every startup prefab definition that has a prefab. Exceptions are caught per host, so a
        /// mod that fails is logged and the remaining hosts are still initialized. Progress for
        /// three hosts reads 1/3, 2/3 and 3/3.
        /// </summary>
        private IEnumerator InitializeModsForMap(ModHost[] modHosts)
        {
            var totalCount = modHosts.Count();
            for (var i = 0; i < totalCount; i++)
            {
                var progressValue = (float)(i + 1) / totalCount;
                var modHost = modHosts[i];

                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Initializing mod '{modHost.CurrentIdentity.ModName}' ({modHost.CurrentIdentity.ModVersion}) - ({i + 1}/{totalCount})", progressValue));
                yield return null;

                try
                {
                    Debug.Log($"Initializing mod '{modHost.CurrentMod.NameInfo.ModName}' (Author: '{modHost.CurrentMod.ModAuthor}', ModToolVersion: '{modHost.CurrentMod.ModToolsVersion}', ModVersion: '{modHost.CurrentMod.NameInfo.ModVersion}', UMod Version: '{modHost.CurrentMod.ModCoreVersion}', ModUnityVersion: '{modHost.CurrentMod.ModUnityVersion}')");

                    foreach (var modAsset in modHost.Assets.FindAll())
                    {
                        if (modAsset.AssetObject is BaseInventoryEntityDefinition itemDefinition)
                        {
                            InventoryManager.AddItemToQueue(itemDefinition);
                        }

                        if (modAsset.AssetObject is StartupPrefabDefinition startupPrefabDefinition)
                        {
                            if (startupPrefabDefinition.PrefabGameObject != null)
                            {
                                _startupPrefabDefinitionItemsToInstantiate.Add(new StartupPrefabDefinitionItem
                                {
                                    Definition = startupPrefabDefinition, OwnerModInfo = modHost.CurrentMod
                                });
                            }
                            else
                            {
                                Debug.LogWarning($"PrefabGameObject on StartupPrefabDefinition was null on '{startupPrefabDefinition.name}' in mod '{modHost?.CurrentMod?.NameInfo.ModName}' so nothing will be instansiated");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed initializing mod '{modHost.CurrentIdentity.ModName}': {e.ToString()}", modHost);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Prepares a newly loaded mod. Inventory prefabs get the fireworks mixer group, external
        /// forces on their particle systems, and replaced or instanced materials, and each sound
        /// definition becomes a MasterAudio dynamic group. Each host gets its own sound group
        /// creator as a child of this object, which persists across scenes. createOnAwake is off,
        /// so the groups are created only by the explicit CreateItems call after all children
        /// exist.
        /// </summary>
        private void HandleModLoaded(ModHost modHost)
        {
            var dynamicSoundGroupCreator = Instantiate(_dynamicSoundGroupCreatorReferenceForInstancing, gameObject.transform);
            dynamicSoundGroupCreator.gameObject.name = $"DynamicSoundGroupCreator - {modHost.name}";
            dynamicSoundGroupCreator.createOnAwake = false;
            // With removeGroupsOnSceneChange off, a mod's sounds stay registered after scene
            // changes.
            dynamicSoundGroupCreator.removeGroupsOnSceneChange = false;
            dynamicSoundGroupCreator.groupBuses = MasterAudio.GroupBuses;

            try
            {
                foreach (var modAsset in modHost.Assets.FindAll())
                {
                    if (modAsset.AssetObject is BaseInventoryEntityDefinition itemDefinition)
                    {
                        AssignAllAudioSourcesToAudioMixer(itemDefinition);
                        EnableExternalForcesModuleOnAllSmokeParticleSystems(itemDefinition);
                        TryEnableGPUInstancingAndReplaceMaterials(itemDefinition);
                    }

                    TrySetupDynamicSoundGroupForModAsset(modHost, modAsset, dynamicSoundGroupCreator);
                }

                // Runs before CreateItems: any existing MasterAudio group with the same name as
                // one of the new children is deleted first, so the new group takes its place.
                TryDeleteExistingModSounds(dynamicSoundGroupCreator);

                dynamicSoundGroupCreator.CreateItems();
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed handling mod '{modHost.CurrentIdentity.ModName}': {e.ToString()}", modHost);
            }
        }

        /// <summary>
        /// Group names come from sound definition names, so a match means a group with that name is
        /// already registered with MasterAudio.
        /// </summary>
        private void TryDeleteExistingModSounds(DynamicSoundGroupCreator dynamicSoundGroupCreator)
        {
            foreach (Transform groupTransformToDelete in dynamicSoundGroupCreator.transform)
            {
                if (MasterAudio.GrabGroup(groupTransformToDelete.gameObject.name, false) != null)
                {
                    Debug.LogWarning($"Deleting sound '{groupTransformToDelete.gameObject.name}' as a new version was added");
                    MasterAudio.DeleteSoundGroup(groupTransformToDelete.gameObject.name);
                }
            }
        }

        /// <summary>
        /// Only particle systems whose own GameObject is active are changed. Each gets a random
        /// multiplier between 0.5 and 1 and reacts only to force fields on the Default layer. The
        /// change is made on the prefab, so later instances carry it.
        /// </summary>
        private void EnableExternalForcesModuleOnAllSmokeParticleSystems(BaseInventoryEntityDefinition inventoryItem)
        {
            foreach (var particleSystem in inventoryItem.PrefabGameObject.GetComponentsInChildren<ParticleSystem>())
            {
                if (particleSystem.gameObject.activeSelf)
                {
                    var externalForces = particleSystem.externalForces;
                    externalForces.enabled = true;
                    externalForces.multiplier = UnityEngine.Random.Range(0.5f, 1f);

                    externalForces.influenceMask = LayerMask.GetMask("Default");
                }
            }
        }

        /// <summary>
        /// Builds a DynamicSoundGroup only for a GameSoundDefinition with at least one clip; other
        /// assets are ignored. The group GameObject takes the sound's name, which is the name
        /// TryDeleteExistingModSounds looks up. Each clip becomes one variation child with its own
        /// AudioSource.
        /// </summary>
        private void TrySetupDynamicSoundGroupForModAsset(ModHost modHost, IModAsset asset, DynamicSoundGroupCreator dynamicSoundGroupCreator)
        {
            if (asset.AssetObject is GameSoundDefinition sound && sound.AudioVariationClips != null && sound.AudioVariationClips.Any())
            {
                GameObject dynamicGroupGameObject = new GameObject();
                dynamicGroupGameObject.name = sound.name;
                dynamicGroupGameObject.transform.parent = dynamicSoundGroupCreator.transform;
                var dynamicSoundGroup = dynamicGroupGameObject.AddComponent<DynamicSoundGroup>();
                dynamicSoundGroup.busIndex = 4;
                dynamicSoundGroup.isUsingOcclusion = true;

                dynamicSoundGroup.curVariationMode = MasterAudioGroup.VariationMode.Normal;

                dynamicSoundGroup.limitPolyphony = false;
                dynamicSoundGroup.voiceLimitCount = 25;

                dynamicSoundGroup.limitMode = MasterAudioGroup.LimitMode.FrameBased;
                dynamicSoundGroup.limitPerXFrames = 3;

                dynamicSoundGroup.groupMasterVolume = sound.Volume;

                dynamicSoundGroup.useClipAgePriority = true;

                foreach (var audioClip in sound.AudioVariationClips)
                {
                    GameObject dynamicGroupVariationGameObject = new GameObject();
                    dynamicGroupVariationGameObject.name = $"{sound.name}_{audioClip.name}_variation";
                    // The AudioSource is added before DynamicGroupVariation, whose VarAudio is
                    // configured right after.
                    dynamicGroupVariationGameObject.AddComponent<AudioSource>();
                    dynamicGroupVariationGameObject.transform.parent = dynamicGroupGameObject.transform;
                    var dynamicGroupVariation = dynamicGroupVariationGameObject.AddComponent<DynamicGroupVariation>();
                    dynamicGroupVariation.weight = 50;
                    dynamicGroupVariation.VarAudio.playOnAwake = false;
                    dynamicGroupVariation.VarAudio.clip = audioClip;

                    dynamicGroupVariation.VarAudio.minDistance = sound.MinDistance;
                    dynamicGroupVariation.VarAudio.maxDistance = sound.MaxDistance;

                    dynamicGroupVariation.VarAudio.RealisticRolloff();

                    // Random pitch is switched on only when either bound is non-zero; with both at
                    // 0, the variation plays at normal pitch. Fades below follow the same rule.
                    if (sound.RandomPitchMin != 0f || sound.RandomPitchMax != 0f)
                    {
                        dynamicGroupVariation.useRandomPitch = true;
                        dynamicGroupVariation.randomPitchMin = sound.RandomPitchMin;
                        dynamicGroupVariation.randomPitchMax = sound.RandomPitchMax;
                    }

                    if (sound.FadeInTime != 0f || sound.FadeOutTime != 0f)
                    {
                        dynamicGroupVariation.useFades = true;
                        dynamicGroupVariation.fadeInTime = sound.FadeInTime;
                        dynamicGroupVariation.fadeOutTime = sound.FadeOutTime;
                    }

                    dynamicSoundGroup.groupVariations.Add(dynamicGroupVariation);
                }
            }
        }

        /// <summary>
        /// For each renderer in the prefab, it swaps any material whose name matches a replacement
        /// and turns on GPU instancing for every resulting material. Empty slots stay null, so
        /// material indices still line up with submeshes.
        /// </summary>
        private void TryEnableGPUInstancingAndReplaceMaterials(BaseInventoryEntityDefinition inventoryItem)
        {
            foreach (var renderer in inventoryItem.PrefabGameObject.GetComponentsInChildren<Renderer>())
            {
                var newMaterials = new List<Material>();

                for (var i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    var mat = renderer.sharedMaterials[i];
                    if (mat == null)
                    {
                        newMaterials.Add(null);
                        continue;
                    }

                    if (_modToolMaterialsToReplaceAsDictionary.TryGetValue(mat.name, out var replacementMaterial))
                    {
                        mat = replacementMaterial;
                    }

                    if (!mat.enableInstancing)
                    {
                        // This changes the material asset itself, so every renderer using it,
                        // including those that share a replacement material, gets instancing.
                        mat.enableInstancing = true;
                    }

                    newMaterials.Add(mat);
                }

                // Reading sharedMaterials gives a copy of the array, so the changes take effect
                // only when the new array is assigned back.
                renderer.sharedMaterials = newMaterials.ToArray();
            }
        }

        /// <summary>
        /// The true argument includes inactive children, so audio sources on disabled parts of the
        /// prefab are also routed to the fireworks mixer group.
        /// </summary>
        private void AssignAllAudioSourcesToAudioMixer(BaseInventoryEntityDefinition item)
        {
            foreach (var audioSource in item.PrefabGameObject.GetComponentsInChildren<AudioSource>(true))
            {
                audioSource.outputAudioMixerGroup = _fireworksAudioMixerGroup;
            }
        }

        #endregion
    }
}
