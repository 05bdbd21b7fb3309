using FireworksMania.Assets.FireworksMania.Scripts.Common;
using UnityEngine;

namespace FireworksMania
{
    //Add this Script to a GameObject to only keep it active
    // when the mod.io environment is set to Test
    public class EnableOnTestModIoBehavior : MonoBehaviour
    {
        private void Start()
        {
            // Checked once at Start; later environment changes neither show nor hide this object
            // again.
            gameObject.SetActive(ConsoleCommands.ModIoEnvironment == ConsoleCommands.ModIoEnvironmentEnum.Test);
        }
    }
}
