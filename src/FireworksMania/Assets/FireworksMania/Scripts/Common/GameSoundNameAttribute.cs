using System;

namespace FireworksMania.Assets.FireworksMania.Scripts.Common
{
    /// <summary>
    /// Marker attribute for parameters only. It carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class GameSoundNameAttribute : Attribute
    {
    }
}
