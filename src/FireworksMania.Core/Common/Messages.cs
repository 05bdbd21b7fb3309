/*
 * Keeps the old message type names in the Common namespace working. Each class is marked Obsolete
 * and derives from the Messaging type of the same name, passing every constructor argument
 * straight through with the same defaults. Code written against the old names still compiles, with
 * a warning. Its instances are also instances of the new types, so they reach any handler that
 * matches on the new type.
 */
using System;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using UnityEngine;

namespace FireworksMania.Core.Common
{
    [Obsolete("Use FireworksMania.Core.Messaging.MessengerEventPlaySound instead")]
    public class MessengerEventPlaySound : Messaging.MessengerEventPlaySound
    {
        /// <summary>
        /// Both flags default to false, exactly as the base constructor is called here.
        /// </summary>
        public MessengerEventPlaySound(string soundGroupName, Transform sourceTransform, bool delayBasedOnDistanceToListener = false, bool followTransform = false)
            : base(soundGroupName, sourceTransform, delayBasedOnDistanceToListener, followTransform)
        {
        }
    }

    [Obsolete("Use FireworksMania.Core.Messaging.MessengerEventPlaySoundAtVector3 instead")]
    public class MessengerEventPlaySoundAtVector3 : Messaging.MessengerEventPlaySoundAtVector3
    {
        /// <summary>
        /// Only the distance-delay flag is optional here, defaulting to false.
        /// </summary>
        public MessengerEventPlaySoundAtVector3(string soundGroupName, Vector3 sourcePosition, bool delayBasedOnDistanceToListener = false)
            : base(soundGroupName, sourcePosition, delayBasedOnDistanceToListener)
        {
        }
    }

    [Obsolete("Use FireworksMania.Core.Messaging.MessengerEventStopSound instead")]
    public class MessengerEventStopSound : Messaging.MessengerEventStopSound
    {
        public MessengerEventStopSound(string soundGroupName, Transform sourceTransform)
            : base(soundGroupName, sourceTransform)
        {
        }
    }

    [Obsolete("Use FireworksMania.Core.Messaging.MessengerEventApplyExplosionForce instead")]
    public class MessengerEventApplyExplosionForce : Messaging.MessengerEventApplyExplosionForce
    {
        public MessengerEventApplyExplosionForce(Rigidbody rigidBody, float actualExplosionForce, Vector3 position, float range, float upwardsModifier, ForceMode forceMode)
            : base(rigidBody, actualExplosionForce, position, range, upwardsModifier, forceMode)
        {
        }
    }

    [Obsolete("Use FireworksMania.Core.Messaging.MessengerEventApplyIgnitableForce instead")]
    public class MessengerEventApplyIgnitableForce : Messaging.MessengerEventApplyIgnitableForce
    {
        public MessengerEventApplyIgnitableForce(IIgnitable ignitable, float ignitionForce)
            : base(ignitable, ignitionForce)
        {
        }
    }
}
