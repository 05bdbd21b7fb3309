/*
 * Message that carries one GameObject, set in the constructor; receivers can read it but cannot
 * replace it.
 */
using UnityEngine;

namespace FireworksMania.Common
{
    internal class MessengerEventPlayerLookAtObject
    {
        public MessengerEventPlayerLookAtObject(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; private set; }
    }
}
