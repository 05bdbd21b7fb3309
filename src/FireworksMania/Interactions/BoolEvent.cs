/*
 * Serializable UnityEvent carrying one bool, so handlers can be wired in the Inspector.
 */
using UnityEngine.Events;
using System;

namespace FireworksMania.Interactions
{
    [Serializable]
    public class BoolEvent : UnityEvent<bool> { }
}
