/*
 * Loading-screen view. It picks a random background variant on Start and every six seconds, and
 * shows that variant's localized text once it resolves. It also mirrors
 * MessengerEventLoadSceneProgress into a label and a Progressor. It subscribes only in Start, so
 * progress broadcast before then is not shown.
 */
using DarkTonic.MasterAudio;

using Doozy.Engine.Progress;
using Doozy.Engine.UI;

using FireworksMania.Core;
using FireworksMania.Core.Messaging;

using TMPro;

using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace FireworksMania.Common
{
	public class SceneLoadingUIController : MonoBehaviour
    {
        [Header("Background and Tips")]
        [SerializeField]
        private Image _backgroundImage = default!;
        [SerializeField]
        private TMP_Text _messageText = default!;
        [SerializeField]
        private TMP_Text _progressText = default!;
        [SerializeField]
        private Progressor _progressor = default!;



        [SerializeField]
        private LoadingScreenMetadata[] _backgroundVariants = default!;
        private LoadingScreenMetadata _activeBackgroundMetadata = default!;
        
        /// <summary>
        /// One background variant: a pool of sprites and one localized text, edited in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        public class LoadingScreenMetadata
        {
            public Sprite[] BackgroundSprites = default!;
            public LocalizedString Text = default!;
        }

        void Start()
        {
            // These checks only log; Start continues afterwards.
            if (_messageText == null)
            {
                Debug.LogError("Missing message text");
            }

            if (_progressText == null)
            {
                Debug.LogError("Missing progress text");
            }

            if (_backgroundImage == null)
            {
                Debug.LogError("Missing backgrounimage'");
            }

            _messageText.text = string.Empty;
            SetRandomBackground();
            // Invoked by method name, first after six seconds and then every six seconds.
            InvokeRepeating("SetRandomBackground", 6, 6);

            Messenger.AddListener<MessengerEventLoadSceneProgress>(SceneLoadingUIController_LoadSceneProgress);
        }

        private void SetRandomBackground()
        {
            // Random.Range with ints excludes the upper bound. With 3 variants the index is 0, 1
            // or 2. At least one variant and one sprite per variant are required.
            _activeBackgroundMetadata = _backgroundVariants[UnityEngine.Random.Range(0, _backgroundVariants.Length)];
            // Subscribing requests the localized string. The handler then fills the message text
            // and unsubscribes itself.
            _activeBackgroundMetadata.Text.StringChanged += LocalizedText_StringChanged;
            _backgroundImage.sprite = _activeBackgroundMetadata.BackgroundSprites[UnityEngine.Random.Range(0, _activeBackgroundMetadata.BackgroundSprites.Length)];
        }

        void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventLoadSceneProgress>(SceneLoadingUIController_LoadSceneProgress);
        }

        private void SceneLoadingUIController_LoadSceneProgress(MessengerEventLoadSceneProgress arg)
        {
            _progressText.text = arg.Message;
            // Shows the loading coroutine's raw progress value.
            _progressor.SetProgress(arg.Progress);
        }

        private void LocalizedText_StringChanged(string value)
        {
            _messageText.text = value;
            // Unsubscribing after the first update means later locale changes do not rewrite this
            // text.
            _activeBackgroundMetadata.Text.StringChanged -= LocalizedText_StringChanged;
        }
    }
}
