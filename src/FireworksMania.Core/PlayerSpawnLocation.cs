using UnityEngine;

namespace FireworksMania.Core
{
    /// <summary>
    /// Place one in a map, the player is spawned at its position and rotation when the map has loaded
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerSpawnLocation : MonoBehaviour
    {
    }
}
