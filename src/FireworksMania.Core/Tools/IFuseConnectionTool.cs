using UnityEngine;

namespace FireworksMania.Core.Tools
{
    public interface IFuseConnectionTool
    {
        /// <summary>
        /// The GameObject this tool is currently acting on.
        /// </summary>
        GameObject CurrentGameObject { get; }
    }
}
