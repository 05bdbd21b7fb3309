/*
 * Contract for anything that can be lit, either by accumulated force or instantly, with a position
 * to light it at.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    public interface IIgnitable
    {
        void Ignite(float ignitionForce);
        void IgniteInstant();
        Transform IgnitePositionTransform { get; }
        bool Enabled { get; }
    }
}
