/*
 * Immutable message payloads for tool and interaction events. Each class copies its constructor
 * arguments into get-only properties, so a listener reads the values that were passed when the
 * event was built. None of these classes has any logic of its own.
 */
using FireworksMania.Interactions.Tools;
using UnityEngine;

namespace FireworksMania.Common
{
	internal class MessengerEventToolMenuItemSelected
    {
        public MessengerEventToolMenuItemSelected(ToolMenuItemType type)
        {
            Type = type;
        }

        public ToolMenuItemType Type { get; }

        /// <summary>
        /// Selects which tool-menu entry was chosen. None is the first member, so it is also the
        /// enum's default value.
        /// </summary>
        public enum ToolMenuItemType
        {
            None,
            IgniteTool,
            PhysicsTool,
            FuseConnectionTool,
            EraserTool,
            DayNightTimeTool,
            QuickSave,
            QuickLoad
        }
    }

    /// <summary>
    /// Carries no data. The event's type alone is the signal that the pick-up tool let go of its
    /// object.
    /// </summary>
    internal class MessengerEventPickUpToolDroppedObject
    {
        public MessengerEventPickUpToolDroppedObject()
        {

        }
    }

    internal class MessengerEventPlayerLockRotationRequest
    {
        public MessengerEventPlayerLockRotationRequest(bool lockRotation)
        {
            LockRotation = lockRotation;
        }

        public bool LockRotation { get; }
    }

    /// <summary>
    /// Holds a reference to the grabbed object, not a copy of its state.
    /// </summary>
    internal class MessengerEventPhysicsToolGrabbedGameObject
    {
        public MessengerEventPhysicsToolGrabbedGameObject(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; }
    }

    /// <summary>
    /// Holds a reference to the released object, in the same way as the grabbed event.
    /// </summary>
    internal class MessengerEventPhysicsToolDroppedGameObject
    {
        public MessengerEventPhysicsToolDroppedGameObject(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; }
    }

    internal class MessengerEventToolItemChanged
    {
        public MessengerEventToolItemChanged(BaseTool tool)
        {
            Tool = tool;
        }

        public BaseTool Tool { get; }
    }

    internal class MessengerEventPickedUpObjectThrowingForceChanged
    {
        public MessengerEventPickedUpObjectThrowingForceChanged(float relativeThrowingForce)
        {
            RelativeThrowingForce = relativeThrowingForce;
        }

        public float RelativeThrowingForce { get; }
    }
}
