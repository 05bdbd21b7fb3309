/*
 * Contract for a point through which a fuse is reached and marked as the source of a connection.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    public interface IFuseConnectionPoint
    {
        Fuse Fuse { get; }
        Vector3 Position { get; }
        void SetAsActiveSource(bool isActiveSource);
    }
}
