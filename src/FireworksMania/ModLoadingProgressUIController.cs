/*
 * Mirrors mod loading progress on screen: each MessengerEventModLoadingProgress writes its message
 * to the text and moves the Progressor to its progress value. The listener is added in Start and
 * removed in OnDestroy, so messages sent before Start are not shown.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using Doozy.Engine.Progress;
using TMPro;
using UnityEngine;

namespace FireworksMania
{
    public class ModLoadingProgressUIController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _progressText;
        [SerializeField]
        private Progressor _progressor;

        private void Start()
        {
            Messenger.AddListener<MessengerEventModLoadingProgress>(ModLoadingProgressUIController_ModLoadingProgress);
        }

        private void ModLoadingProgressUIController_ModLoadingProgress(MessengerEventModLoadingProgress arg)
        {
            _progressText.text = arg.Message;
            _progressor.SetProgress(arg.Progress);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventModLoadingProgress>(ModLoadingProgressUIController_ModLoadingProgress);
        }
    }
}
