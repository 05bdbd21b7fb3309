/*
 * Holds an asset's list of entity definitions and serves them by id through a dictionary built
 * from that list, plus a list of locked-entity entries. The dictionary is built in Awake and
 * rebuilt whenever Items finds it null or empty. After Clear, the next read of Items restores the
 * serialized list and drops anything added at run time. Each read of Items returns a fresh copy,
 * so callers cannot change the stored map through it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania.ScriptableObjects.EntityDefinitions
{
    [CreateAssetMenu(fileName = "New Entity Definition Database", menuName = "Fireworks Mania/Entity Definition Database")]
    public class EntityDefinitionDatabase : ScriptableObject
    {
        [SerializeField] private List<LockedEntityDefinition> _lockedEntities;
        [SerializeField] private List<Core.Definitions.EntityDefinitions.BaseEntityDefinition> _entities;

        private Dictionary<string, Core.Definitions.EntityDefinitions.BaseEntityDefinition> _entitiesAsDictionary;

        private void Awake()
        {
            InitializeEntityDictionary();
        }

        private void InitializeEntityDictionary()
        {
            if (IsTimeToInitializeEntityDictionary())
            {
                // ToDictionary throws on a duplicate Id, so every serialized entity needs a
                // distinct Id, compared case-sensitively.
                _entitiesAsDictionary = _entities.ToDictionary(x => x.Id, d => d);
            }
        }

        public Core.Definitions.EntityDefinitions.BaseEntityDefinition GetEntityDefinition(string entityDefinitionId)
        {
            // An unknown id logs an error and returns null, so callers must handle null.
            if (Items.TryGetValue(entityDefinitionId, out var entityDefinition))
            {
                return entityDefinition;
            }

            Debug.LogError($"Unable to find BaseEntityMetadata with id '{entityDefinitionId}'", this);

            return null;
        }

        /// <summary>
        /// Used for dynamically adding a BaseEntityMetadata, DO NOT USE IT IF YOU DON'T KNOW WHAT IT IS DOING
        /// </summary>
        public void AddEntityDefinition(Core.Definitions.EntityDefinitions.BaseEntityDefinition entityDefinition)
        {
            if (entityDefinition == null)
            {
                Debug.LogError("Unable to add null to EntityDefinitionDatabase");
                return;
            }

            // A duplicate id is rejected with a warning, and the existing definition stays in
            // place.
            if (_entitiesAsDictionary.ContainsKey(entityDefinition.Id))
            {
                Debug.LogWarning($"Unable to add '{entityDefinition.Id}' to EntityDefinitionDatabase as id already exists");
                return;
            }

            // Added entries live only in the dictionary, not in the serialized list, so any
            // rebuild loses them.
            _entitiesAsDictionary.Add(entityDefinition.Id, entityDefinition);
        }

        public IReadOnlyDictionary<string, Core.Definitions.EntityDefinitions.BaseEntityDefinition> Items
        {
            get
            {
                if (IsTimeToInitializeEntityDictionary())
                {
                    InitializeEntityDictionary();
                }

                return _entitiesAsDictionary.ToDictionary(x => x.Key, x => x.Value);
            }
        }

        public IEnumerable<LockedEntityDefinition> LockedEntityDefinitions => _lockedEntities;

        public void Clear()
        {
            _entitiesAsDictionary.Clear();
        }

        private bool IsTimeToInitializeEntityDictionary()
        {
            // An empty map counts as uninitialized, so an asset with no serialized entities
            // rebuilds an empty map on every Items read.
            return _entitiesAsDictionary == null || !_entitiesAsDictionary.Any();
        }
    }
}
