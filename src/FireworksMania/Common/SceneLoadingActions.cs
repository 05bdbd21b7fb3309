/*
 * UI-callable actions that trigger scene changes. Restarting re-broadcasts a map load with the map
 * data that SceneLoadingManager stored. The main menu goes through a MessengerEventLoadScene
 * request. The connection-failure scene is loaded directly, without the loading screen.
 */
using System;

using FireworksMania.Core.Messaging;

using UnityEngine;

namespace FireworksMania.Common
{
    // Used to parent this objects as targets for Doozys buildin scene loading action
    // Reference: https://doozyentertainment.com/basics/actions/scene_loading_action/
    [Obsolete("I guess this should be obsolete soon as we now load maps via definitions and messages")]
    public class SceneLoadingActions : MonoBehaviour
    {

        public void RestartCurrentMap()
        {
            // GetCurrentMapData returns null after a plain scene load, because
            // LoadSingleSceneCoroutine clears it. In that case the broadcast request carries null
            // map data.
            Messenger.Broadcast(new MessengerEventLoadMap(SceneLoadingManager.Instance.GetCurrentMapData()));
        }

        public void LoadMainMenu()
        {
            // Goes through the messenger, so SceneLoadingManager's busy check and loading screen
            // both apply.
            Messenger.Broadcast(new MessengerEventLoadScene("MainMenu"));
        }

        public void LoadUnableToConnectScene()
        {
            // Bypasses the messenger and the busy flag and loads synchronously, replacing all open
            // scenes.
            SceneLoadingManager.Instance.LoadSceneWithOutLoadingScreen("UnableToConnect");
        }

    }
}
