/*
 * Tooltip asset holding a localized description and a list of named button icons. Show and Hide
 * broadcast the asset through static events, so any listener can display or remove it.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace FireworksMania.ScriptableObjects
{
    [CreateAssetMenu(fileName = "New Tooltip Metadata", menuName = "Fireworks Mania/Tooltip metadata")]
    public class TooltipMetadata : ScriptableObject
    {
        [Serializable]
        public struct TooltipIconMetadata
        {
            public Sprite Icon;
            public string Name;
        }

        /// <summary>
        /// These static delegates are shared by every tooltip asset and outlive scenes, so
        /// subscribers must remove themselves or they keep receiving calls.
        /// </summary>
        public static Action<TooltipMetadata> OnTooltipShown;
        public static Action<TooltipMetadata> OnTooltipHidden;

        public TooltipIconMetadata[] Buttons;
        public LocalizedString LocalizedDescription;

        public void Show()
        {
            OnTooltipShown?.Invoke(this);
        }

        public void Hide()
        {
            OnTooltipHidden?.Invoke(this);
        }
    }
}
