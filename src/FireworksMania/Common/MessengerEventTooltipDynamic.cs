/*
 * Read-only message bundling tooltip metadata, the GameObject it applies to, an enabled flag and
 * optional custom text, all fixed at construction.
 */
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Common
{
    internal class MessengerEventTooltipDynamic
    {
        /// <summary>
        /// customText defaults to an empty string, so receivers get a non-null string unless null
        /// is passed explicitly.
        /// </summary>
        public MessengerEventTooltipDynamic(TooltipMetadata tooltip, GameObject gameObject, bool enabled, string customText = "")
        {
            Tooltip = tooltip;
            GameObject = gameObject;
            Enabled = enabled;
            CustomText = customText;
        }

        public TooltipMetadata Tooltip { get; }
        public GameObject GameObject { get; }
        public bool Enabled { get; }
        public string CustomText { get; }
    }
}
