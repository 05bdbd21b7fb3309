// Stand-in for Unity's SceneManager: scenes load empty (or with content the host registered), one operation per frame.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        private readonly Engine.SceneData _data;
        internal Scene(Engine.SceneData data) { _data = data; }
        public string name => _data?.Name;
        public bool isLoaded => _data != null && _data.Loaded && Engine.Scenes.Contains(_data);
        public int handle => _data?.Handle ?? 0;
        public bool IsValid() => _data != null;
        /// <summary>
        /// Roots flagged as destroyed are left out, so an object destroyed earlier in the same
        /// frame no longer shows here.
        /// </summary>
        public GameObject[] GetRootGameObjects() => _data?.Roots.Where(r => !r._destroyed).ToArray() ?? Array.Empty<GameObject>();
        internal Engine.SceneData Data => _data;
        public bool Equals(Scene other) => ReferenceEquals(_data, other._data);
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        static SceneManager() => Engine.Resetting += () => { sceneLoaded = null; sceneUnloaded = null; };

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Engine.QueueSceneOperation(op, sceneName, mode, false);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.QueueSceneOperation(op, sceneName, LoadSceneMode.Additive, true);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

        public static Scene GetSceneByName(string name) =>
            new Scene(Engine.Scenes.FirstOrDefault(s => s.Name == name && s != Engine.DontDestroyScene));
        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.ActiveScene = scene.Data;
            return true;
        }
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            if (!sourceScene.isLoaded || !destinationScene.isLoaded) return;
            foreach (var root in sourceScene.Data.Roots.ToArray()) MoveGameObjectToScene(root, destinationScene);
            Engine.UnloadScene(sourceScene.Data);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A child object or an invalid scene is ignored silently here, where Unity reports an
            // error.
            if (go.transform.parent != null || !scene.IsValid()) return;
            go._scene?.Roots.Remove(go);
            go._scene = scene.Data;
            scene.Data.Roots.Add(go);
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
        internal static void RaiseSceneUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);
    }
}
