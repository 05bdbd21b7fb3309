/*
 * Serializable UnityEvent carrying an int and a float, assignable in the Inspector.
 */
using UnityEngine.Events;
using System;

namespace FireworksMania.Interactions
{
    [Serializable]
    public class IntFloatEvent : UnityEvent<int, float> { }
}
