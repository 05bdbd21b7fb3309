/*
 * Starts the game outside the Unity player from the command line. The first argument sets the data
 * folder, defaulting to GameData next to the executable. The second sets the seconds to run,
 * defaulting to 3 and parsed with the invariant culture so "2.5" reads the same in every locale.
 * Main calls Start, which resets the engine, registers hand-built prefabs under the Resources
 * paths Bootstrapper loads, runs the load-time initializers of Bootstrapper's assembly and loads
 * Splash. Main then runs one frame, reads back the mixer volumes and quality settings, runs for
 * the given time and logs the active scene before quitting.
 */
using System;
using System.Globalization;
using System.IO;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Initialization;
using FireworksMania.Modding;
using QFSW.QC;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace FireworksMania.Host
{
    // Plays the Unity player's part: points the data folder, registers the prefabs that Bootstrapper loads
    // from Resources, runs the [RuntimeInitializeOnLoadMethod]s, loads the first scene and runs the player loop.
    public static class Program
    {
        /// <summary>
        /// Created in RegisterPrefabs and read in Main, so Main may only query it after Start has
        /// run.
        /// </summary>
        private static AudioMixer _mixer;

        public static void Main(string[] args)
        {
            var dataPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "GameData");
            var seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 3f;
            Start(dataPath);
            // One frame passes first so the startup components have run before their results are
            // read back below.
            Engine.RunFrames(1);
            _mixer.GetFloat("MasterVolume", out var master);
            _mixer.GetFloat("AmbientVolume", out var ambient);
            Debug.Log($"Global settings applied: MasterVolume {master} dB, AmbientVolume {ambient} dB, vSync {QualitySettings.vSyncCount}, frame limit {Application.targetFrameRate}");
            Engine.RunSeconds(seconds);
            Debug.Log($"Active scene after {seconds} s: '{SceneManager.GetActiveScene().name}'");
            Engine.Quit();
        }

        public static void Start(string dataPath)
        {
            Engine.Reset(dataPath);
            // Logs every scene load, Splash included, along with any scene loaded after it during
            // the run.
            SceneManager.sceneLoaded += (scene, mode) => Debug.Log($"Scene loaded: '{scene.name}' ({mode})");
            // Order matters: the prefabs must be registered before the initializers run, because
            // those load them from Resources by path.
            RegisterPrefabs();
            Engine.RunInitializeOnLoadMethods(typeof(Bootstrapper).Assembly);
            // Splash is loaded last, once everything it may need has been registered and
            // initialized.
            SceneManager.LoadScene("Splash");
        }

        private static void RegisterPrefabs()
        {
            // The mixer created here is the one Main queries, so the logged volumes are whatever
            // GlobalSettingsInitializer set on it.
            var bootstrapper = Engine.CreatePrefab("Bootstrapper");
            _mixer = ScriptableObject.CreateInstance<AudioMixer>();
            bootstrapper.AddComponent<GlobalSettingsInitializer>().MasterAudioMixer = _mixer;
            bootstrapper.AddComponent<SteamManagerInitializer>();
            bootstrapper.AddComponent<UnityServiceInitializer>();
            bootstrapper.AddComponent<AntiCrackInitializer>();
            bootstrapper.AddComponent<SceneLoadingManager>();
            // This path string must match the one the bootstrap code loads, or the prefab is not
            // found.
            Engine.RegisterResource("Prefabs/Bootstrapper", bootstrapper);

            var masterAudio = Engine.CreatePrefab("MasterAudio");
            masterAudio.AddComponent<MasterAudio>();
            // Fills the manager's private fallback-listener field, by the name given, with the
            // AudioListener added to this same prefab.
            Inspector.Set(masterAudio.AddComponent<MasterAudioManager>(), "_fallBackAudioListener", masterAudio.AddComponent<AudioListener>());
            Engine.RegisterResource("Prefabs/MasterAudio", masterAudio);

            var console = Engine.CreatePrefab("QuantumConsole");
            console.AddComponent<QuantumConsole>();
            Engine.RegisterResource("Prefabs/QuantumConsoleVariantPrefab", console);

            var modManager = Engine.CreatePrefab("ModManager");
            // The sound group creator is made a child of the ModManager prefab, and its component
            // is put into ModManager's private field by name.
            var soundGroupCreator = Engine.CreatePrefab("DynamicSoundGroupCreator");
            soundGroupCreator.transform.SetParent(modManager.transform, false);
            Inspector.Set(modManager.AddComponent<ModManager>(), "_dynamicSoundGroupCreatorReferenceForInstancing", soundGroupCreator.AddComponent<DynamicSoundGroupCreator>());
            Engine.RegisterResource("Prefabs/ModManager", modManager);
        }
    }
}
