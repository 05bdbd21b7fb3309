/*
 * Contract for anything that exposes a display name and its GameObject.
 */
using UnityEngine;

namespace FireworksMania.Core.Interactions
{
    public interface IHaveObjectInfo
    {
        string Name { get; }
        GameObject GameObject { get; }
    }
}
