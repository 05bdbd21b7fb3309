/*
 * Before the first scene loads, LoadMain logs the game version and instantiates four prefabs from
 * Resources in a fixed order, each kept alive across scene loads. The console prefab is
 * deactivated right after creation through the optional callback.
 */
using System;
using DarkTonic.MasterAudio;
using QFSW.QC;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class Bootstrapper : MonoBehaviour
    {
        /// <summary>
        /// BeforeSceneLoad runs this before the first scene's objects wake, so these persistent
        /// objects already exist when that scene starts.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void LoadMain()
        {
            Debug.Log($"GameVersion: {Application.version}");
            InitializePrefab("Prefabs/Bootstrapper");
            InitializePrefab("Prefabs/MasterAudio");
            InitializePrefab("Prefabs/QuantumConsoleVariantPrefab",
                console =>
                {
                    var quantumConsole = console.GetComponent<QuantumConsole>();
                    quantumConsole.Deactivate();
                });
            InitializePrefab("Prefabs/ModManager");
        }

        private static void InitializePrefab(string prefabResourcePath, Action<GameObject> onComplete = null)
        {
            // The as cast gives null when the loaded object is not a GameObject; that case becomes
            // a UnityException naming the path.
            var instance = Instantiate(Resources.Load(prefabResourcePath)) as GameObject;
            if (instance == null)
            {
                throw new UnityException($"Unable to instantiate '{prefabResourcePath}'");
            }
            DontDestroyOnLoad(instance);
            // The callback runs after DontDestroyOnLoad, so it receives the persistent instance.
            onComplete?.Invoke(instance);
        }
    }
}
