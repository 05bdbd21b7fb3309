/*
 * Adds nothing to BaseInventoryEntityDefinition except a distinct type and an asset-creation menu
 * entry.
 */
using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    [CreateAssetMenu(fileName = "New Firework Entity Definition", menuName = "Fireworks Mania/Firework Entity Definition")]
    public class FireworkEntityDefinition : BaseInventoryEntityDefinition
    {
    }
}
