using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    /// <summary>
    /// Broadcasts its configured menu item type when selected. PickUpTool drops its held object for
    /// any type except None.
    /// </summary>
    public class ToolMenuItem : MonoBehaviour
    {
        [SerializeField]
        private MessengerEventToolMenuItemSelected.ToolMenuItemType _toolMenuItemType;

        public void Select()
        {
            Messenger.Broadcast(new MessengerEventToolMenuItemSelected(_toolMenuItemType));
        }
    }
}
