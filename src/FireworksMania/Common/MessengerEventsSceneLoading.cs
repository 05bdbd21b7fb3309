/*
 * Message payloads for scene loading. MessengerEventLoadMap and MessengerEventLoadScene are
 * requests that SceneLoadingManager handles. The progress events pair a text with a float for
 * display. SceneLoadingManager fills MessengerEventLoadSceneProgress with the raw AsyncOperation
 * progress, or 0 for its initialization steps.
 */
using FireworksMania.Modding;

namespace FireworksMania.Common
{
	internal class MessengerEventLoadMap
    {
        public MessengerEventLoadMap(MapData mapModData)
        {
            MapData = mapModData;
        }

        public MapData MapData { get; }
    }

    internal class MessengerEventLoadScene
    {
        /// <summary>
        /// isSceneReload is optional and defaults to false. SceneLoadingActions leaves it at that
        /// default when it requests the main menu.
        /// </summary>
        public MessengerEventLoadScene(string sceneName, bool isSceneReload = false)
        {
            SceneName = sceneName;
            IsSceneReload = isSceneReload;
        }

        public string SceneName { get; }

        public bool IsSceneReload { get; }
    }

    internal class MessengerEventLoadSceneProgress
    {
        public MessengerEventLoadSceneProgress(string message, float progress)
        {
            Message = message;
            Progress = progress;
        }

        public string Message { get; }
        public float Progress { get; }
    }

    internal class MessengerEventModLoadingProgress
    {
        public MessengerEventModLoadingProgress(string message, float progress)
        {
            Message = message;
            Progress = progress;
        }

        public string Message { get; }
        public float Progress { get; }
    }
}
