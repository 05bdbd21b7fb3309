/*
 * Shows a loading view while BlueprintManager reports work. The begin event shows the view, the
 * end event hides it, and each progress event updates the Progressor and toggles a longer-loading
 * message. The view starts hidden, and OnDestroy removes the three handlers from
 * BlueprintManager's static events so that they no longer point at a destroyed component.
 */
using FireworksMania.Persistance;
using Doozy.Engine.Progress;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
    public class BlueprintLoadingUIManager : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField]
        private Progressor _progressor;
        [SerializeField]
        private TextMeshProUGUI _longerLoadingMessageText;

        [SerializeField]
        private UIView _blueprintLoadingView;

        private void Start()
        {
            if (_progressor == null)
            {
                Debug.LogError("Missing 'Progressor'", this);
            }
            if (_longerLoadingMessageText == null)
            {
                Debug.LogError("Missing 'TextMeshProUGUI'", this);
            }
            if (_blueprintLoadingView == null)
            {
                Debug.LogError("Missing 'UIView'", this);
            }

            _blueprintLoadingView.Hide(false);
            // The view is hidden before the subscriptions are made, so it starts hidden until the
            // first begin event.
            BlueprintManager.OnProgress += OnProgress;
            BlueprintManager.OnBeginProgress += OnBeginProgress;
            BlueprintManager.OnEndProgress += OnEndProgress;
        }

        private void OnBeginProgress()
        {
            _blueprintLoadingView.Show(false);
        }

        private void OnEndProgress()
        {
            _blueprintLoadingView.Hide(false);
        }

        private void OnProgress(BlueprintProgressEventArgs args)
        {
            _progressor.SetProgress(args.Value);
            // IsLongerLoading is applied again on every progress update, so the message can also
            // disappear partway through a load.
            _longerLoadingMessageText.gameObject.SetActive(args.IsLongerLoading);
        }

        private void OnDestroy()
        {
            BlueprintManager.OnProgress -= OnProgress;
            BlueprintManager.OnBeginProgress -= OnBeginProgress;
            BlueprintManager.OnEndProgress -= OnEndProgress;
        }
    }
}
