using System.Collections.Generic;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.UI.Tooltips
{
    public class TooltipUIManager : MonoBehaviour
    {
        [SerializeField]
        private TooltipUIItem _tooltipUIItemPrefab;
        [SerializeField]
        private Transform _tooltipContainer;

        private readonly Dictionary<TooltipMetadata, TooltipUIItem> _tooltipItems = new Dictionary<TooltipMetadata, TooltipUIItem>();
        private readonly Dictionary<TooltipMetadata, string> _customTexts = new Dictionary<TooltipMetadata, string>();

        private void Awake()
        {
            if (_tooltipUIItemPrefab == null)
            {
                Debug.LogError("Missing TooltipUIItem prefab", this);
                return;
            }

            if (_tooltipContainer == null)
            {
                Debug.LogError("Missing tooltip container", this);
                return;
            }

            TooltipMetadata.OnTooltipShown += TooltipUIManager_TooltipShown;
            TooltipMetadata.OnTooltipHidden += TooltipUIManager_TooltipHidden;
            Messenger.AddListener<MessengerEventTooltipDynamic>(TooltipUIManager_TooltipDynamic);
        }

        private void OnDestroy()
        {
            TooltipMetadata.OnTooltipShown -= TooltipUIManager_TooltipShown;
            TooltipMetadata.OnTooltipHidden -= TooltipUIManager_TooltipHidden;
            Messenger.RemoveListener<MessengerEventTooltipDynamic>(TooltipUIManager_TooltipDynamic);
        }

        private void TooltipUIManager_TooltipShown(TooltipMetadata tooltip)
        {
            ShowTooltip(tooltip, string.Empty);
        }

        private void TooltipUIManager_TooltipHidden(TooltipMetadata tooltip)
        {
            if (tooltip != null && _tooltipItems.TryGetValue(tooltip, out var item) && item != null)
            {
                item.Hide();
            }
        }

        private void TooltipUIManager_TooltipDynamic(MessengerEventTooltipDynamic args)
        {
            if (args.Enabled)
            {
                ShowTooltip(args.Tooltip, args.CustomText);
            }
            else
            {
                TooltipUIManager_TooltipHidden(args.Tooltip);
            }
        }

        private void ShowTooltip(TooltipMetadata tooltip, string customText)
        {
            if (tooltip == null)
            {
                return;
            }

            bool isNew = !_tooltipItems.TryGetValue(tooltip, out var item) || item == null;
            if (isNew)
            {
                item = Instantiate(_tooltipUIItemPrefab, _tooltipContainer);
                _tooltipItems[tooltip] = item;
            }

            if (isNew || _customTexts[tooltip] != customText)
            {
                item.Setup(tooltip, customText);
                _customTexts[tooltip] = customText;
            }

            if (isNew || !item.IsShown)
            {
                item.Show();
            }
        }
    }
}
