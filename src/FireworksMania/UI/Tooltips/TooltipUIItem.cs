/*
 * Displays one tooltip. Setup shows an icon image for each button in the TooltipMetadata, keeps
 * the text label in step with the localized description, and shows an optional custom text panel.
 * Show and Hide tween the scale over 0.1 seconds with DOTween and track IsShown. Awake hides every
 * icon and the custom panel, so only the icons that Setup fills are visible.
 */
using FireworksMania.ScriptableObjects;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace FireworksMania.UI.Tooltips
{
    public class TooltipUIItem : MonoBehaviour
    {
        [Header("Main ToolTip")]
        [SerializeField]
        private Image[] _tooltipUIIconImages;
        [SerializeField]
        private TextMeshProUGUI _textLabel;

        [Header("Custom ToolTip")]
        [SerializeField]
        private TextMeshProUGUI _customTextLabel;
        [SerializeField]
        private GameObject _customToolTipPanel;

        private TooltipMetadata _tooltipMeta;

        private void Awake()
        {
            if (_customToolTipPanel != null) _customToolTipPanel.SetActive(false);

            foreach (var item in _tooltipUIIconImages)
            {
                item.gameObject.SetActive(false);
            }
        }

        public void Setup(TooltipMetadata tooltip, string customText = "")
        {
            _tooltipMeta = tooltip;

            // Icons are matched by index, so the metadata may have at most as many buttons as
            // there are icon images. For example, 3 buttons light images 0 to 2, and the rest stay
            // hidden from Awake.
            for (int i = 0; i < _tooltipMeta.Buttons.Length; i++)
            {
                var iconMeta = _tooltipMeta.Buttons[i];
                _tooltipUIIconImages[i].sprite = iconMeta.Icon;
                _tooltipUIIconImages[i].gameObject.SetActive(true);
            }

            // The label is only written when StringChanged fires, and OnDestroy removes this
            // subscription.
            _tooltipMeta.LocalizedDescription.StringChanged += LocalizedDescription_StringChanged;

            if (_customToolTipPanel != null)
            {
                // A null or empty customText hides the panel and any other text fills and shows
                // it. Without a panel the custom text is ignored.
                if (string.IsNullOrEmpty(customText))
                {
                    _customToolTipPanel.SetActive(false);
                }
                else
                {
                    _customTextLabel.text = customText;
                    _customToolTipPanel.SetActive(true);
                }
            }
        }

        private void OnDestroy()
        {
            if (_tooltipMeta?.LocalizedDescription != null)
            {
                _tooltipMeta.LocalizedDescription.StringChanged -= LocalizedDescription_StringChanged;
            }
        }

        private void LocalizedDescription_StringChanged(string value)
        {
            _textLabel.text = value;
        }

        private bool _isShown = true;
        public bool IsShown => _isShown;

        public void Show()
        {
            _isShown = true;
            gameObject.SetActive(true);
            // Scale is reset to zero before the tween to 1, so each Show pops in from nothing even
            // if the item is already visible.
            transform.localScale = Vector3.zero;
            transform.DOScale(1f, .1f);
        }

        public void Hide()
        {
            // Hide only shrinks the item to zero and leaves the GameObject active, while Show
            // activates it. _isShown becomes false at once, before the tween finishes.
            transform.DOScale(0f, .1f);
            _isShown = false;
        }
    }
}
