using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.UI
{
    public class SplashSceneManager : MonoBehaviour
    {
        private void Start()
        {
            Invoke(nameof(LoadInitializerScene), 6f);
        }

        private void LoadInitializerScene()
        {
            Messenger.Broadcast(new MessengerEventLoadScene("MainMenu", false));
        }
    }
}
