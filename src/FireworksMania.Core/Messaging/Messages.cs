/*
 * Immutable message payloads: each class takes its values once in the constructor and exposes them
 * through get-only properties, so a listener cannot reassign what later listeners receive.
 * Messenger delivers a message only to listeners registered for its exact static type. Each class
 * here therefore acts as its own channel, and a class with no members still works as a signal. The
 * classes share no state and need no call order.
 */
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Tools;
using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    public class MessengerEventPlaySound
    {
        /// <summary>
        /// Both flags default to false, so a caller passing only a group name and transform asks
        /// for neither distance-based delay nor following.
        /// </summary>
        public MessengerEventPlaySound(string soundGroupName, Transform sourceTransform, bool delayBasedOnDistanceToListener = false, bool followTransform = false)
        {
            SoundGroupName = soundGroupName;
            SourceTransform = sourceTransform;
            DelayBasedOnDistanceToListener = delayBasedOnDistanceToListener;
            FollowTransform = followTransform;
        }

        public string SoundGroupName { get; }
        public Transform SourceTransform { get; }
        public bool DelayBasedOnDistanceToListener { get; }
        public bool FollowTransform { get; }
    }

    public class MessengerEventPlaySoundAtVector3
    {
        /// <summary>
        /// Variant for a fixed world position: with no transform to follow, it carries no follow
        /// flag.
        /// </summary>
        public MessengerEventPlaySoundAtVector3(string soundGroupName, Vector3 sourcePosition, bool delayBasedOnDistanceToListener = false)
        {
            SoundGroupName = soundGroupName;
            SourcePosition = sourcePosition;
            DelayBasedOnDistanceToListener = delayBasedOnDistanceToListener;
        }

        public string SoundGroupName { get; }
        public Vector3 SourcePosition { get; }
        public bool DelayBasedOnDistanceToListener { get; }
    }

    public class MessengerEventStopSound
    {
        /// <summary>
        /// The sound is named by group name and transform together, the same pair a
        /// MessengerEventPlaySound carries.
        /// </summary>
        public MessengerEventStopSound(string soundGroupName, Transform sourceTransform)
        {
            SoundGroupName = soundGroupName;
            SourceTransform = sourceTransform;
        }

        public string SoundGroupName { get; }
        public Transform SourceTransform { get; }
    }

    public class MessengerEventApplyExplosionForce
    {
        /// <summary>
        /// The arguments line up with the parameters of Unity's Rigidbody.AddExplosionForce: force,
        /// explosion position, radius, upwards modifier and force mode.
        /// </summary>
        public MessengerEventApplyExplosionForce(Rigidbody rigidBody, float actualExplosionForce, Vector3 position, float range, float upwardsModifier, ForceMode forceMode)
        {
            RigidBody = rigidBody;
            ActualExplosionForce = actualExplosionForce;
            Position = position;
            Range = range;
            UpwardsModifier = upwardsModifier;
            ForceMode = forceMode;
        }

        public Rigidbody RigidBody { get; }
        public float ActualExplosionForce { get; }
        public Vector3 Position { get; }
        public float Range { get; }
        public float UpwardsModifier { get; }
        public ForceMode ForceMode { get; }
    }

    public class MessengerEventApplyIgnitableForce
    {
        public MessengerEventApplyIgnitableForce(IIgnitable ignitable, float ignitionForce)
        {
            Ignitable = ignitable;
            IgnitionForce = ignitionForce;
        }

        public IIgnitable Ignitable { get; }
        public float IgnitionForce { get; }
    }

    public class MessengerEventChangeUIMode
    {
        public MessengerEventChangeUIMode(bool showCursor, bool canPlayerMove)
        {
            ShowCursor = showCursor;
            CanPlayerMove = canPlayerMove;
        }

        public bool ShowCursor { get; }
        public bool CanPlayerMove { get; }
    }

    public class MessengerEventLoadSceneCompleted
    {
        public MessengerEventLoadSceneCompleted(string sceneName)
        {
            SceneName = sceneName;
        }

        public string SceneName { get; }
    }

    public class MessengerEventFuseConnectionToolEnableChanged
    {
        public MessengerEventFuseConnectionToolEnableChanged(IFuseConnectionTool fuseConnectionTool, bool isEnabled)
        {
            FuseConnectionTool = fuseConnectionTool;
            IsEnabled = isEnabled;
        }

        public IFuseConnectionTool FuseConnectionTool { get; }
        public bool IsEnabled { get; }
    }

    public class MessengerEventDayNightChanged
    {
        public MessengerEventDayNightChanged(bool isDay)
        {
            IsDay = isDay;
        }

        public bool IsDay { get; }
    }

    /// <summary>
    /// Carries no data: the type itself is the message, since Messenger keys its listeners by type.
    /// </summary>
    public class MessengerEventBlueprintStartLoading
    {
    }

    /// <summary>
    /// Like the start message, this is an empty type used only as a signal.
    /// </summary>
    public class MessengerEventBlueprintCompletedLoading
    {
    }
}
