/*
 * Waits six seconds after Start and then broadcasts a request to load the MainMenu scene, passing
 * false along in MessengerEventLoadScene.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.UI
{
    public class SplashSceneManager : MonoBehaviour
    {
        private void Start()
        {
            Invoke(nameof(LoadMainMenuScene), 6f);
        }

        private void LoadMainMenuScene()
        {
            Messenger.Broadcast(new MessengerEventLoadScene("MainMenu", false));
        }
    }
}
