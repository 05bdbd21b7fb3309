/*
 * Serializable pairing of an entity id with a flag saying whether that entity still appears in the
 * inventory while locked; both values are read-only at run time.
 */
using System;
using UnityEngine;

namespace FireworksMania.ScriptableObjects.EntityDefinitions
{
    [Serializable]
    public class LockedEntityDefinition
    {
        [SerializeField] private string _entityId;
        [SerializeField] private bool _showInInventoryWhenLocked;

        public string EntityId => _entityId;
        public bool ShowInInventoryWhenLocked => _showInInventoryWhenLocked;
    }
}
