/*
 * Concrete entity definition asset type that adds nothing to its base class, so it can be created
 * from the asset menu.
 */
using UnityEngine;

namespace FireworksMania.ScriptableObjects.EntityDefinitions
{
    [CreateAssetMenu(fileName = "New Raw Prefab Entity Definition", menuName = "Fireworks Mania/Raw Prefab Entity Definition")]
    public class RawPrefabEntityDefinition : Core.Definitions.EntityDefinitions.BaseEntityDefinition
    {
    }
}
