/*
 * Gives a GameObject a persistent instance id and converts its definition id and transform to and
 * from SaveableEntityData. All live instances share a static map from id to component. Awake picks
 * a fresh GUID when the serialized id is empty or held by another live entity, then registers, and
 * OnDestroy unregisters. RestoreState moves the registration to the saved id before applying the
 * transform, so after loading, the map finds the entity by the id stored in the blueprint.
 */
using System;
using System.Collections.Generic;
using FireworksMania.Core.Definitions.EntityDefinitions;
using UnityEngine;

namespace FireworksMania.Core.Persistence
{
    [DisallowMultipleComponent]
    public class SaveableEntity : MonoBehaviour
    {
        private static readonly Dictionary<string, SaveableEntity> _liveEntitiesById = new Dictionary<string, SaveableEntity>();

        [SerializeField]
        private BaseEntityDefinition _entityDefinition;

        [SerializeField, Tooltip("Unique per instance, generated if empty")]
        private string _entityInstanceId;

        public string EntityInstanceId => _entityInstanceId;
        public BaseEntityDefinition EntityDefinition => _entityDefinition;
        /// <summary>
        /// CaptureState reads the definition's Id, so check this first.
        /// </summary>
        public bool IsValidForSaving => _entityDefinition != null;

        private void Awake()
        {
            // Clones of a prefab or of another entity carry the same id, so they get their own
            if (string.IsNullOrEmpty(_entityInstanceId) || IsIdUsedByAnotherEntity(_entityInstanceId))
            {
                _entityInstanceId = Guid.NewGuid().ToString();
            }

            Register();
        }

        private void Start()
        {
            if (_entityDefinition == null)
            {
                Debug.LogError("Missing EntityDefinition", this);
            }
        }

        private void OnDestroy()
        {
            Unregister();
        }

        public SaveableEntityData CaptureState()
        {
            return new SaveableEntityData
            {
                EntityInstanceId = _entityInstanceId,
                EntityDefinitionId = _entityDefinition.Id,
                Position = transform.position,
                Rotation = transform.rotation,
                Scale = transform.localScale
            };
        }

        public void RestoreState(SaveableEntityData data)
        {
            // A null or empty saved id keeps the current one; unregistering under the old id first
            // keeps the map from holding a stale key for this entity.
            if (!string.IsNullOrEmpty(data.EntityInstanceId) && data.EntityInstanceId != _entityInstanceId)
            {
                Unregister();
                _entityInstanceId = data.EntityInstanceId;
                Register();
            }

            transform.position = data.Position;
            transform.rotation = data.Rotation;
            transform.localScale = data.Scale;
        }

        private bool IsIdUsedByAnotherEntity(string entityInstanceId)
        {
            // Unity's overloaded != treats a destroyed entity still in the map as null, so its id
            // can be reused.
            return _liveEntitiesById.TryGetValue(entityInstanceId, out var existing) && existing != null && existing != this;
        }

        private void Register()
        {
            _liveEntitiesById[_entityInstanceId] = this;
        }

        private void Unregister()
        {
            // The null check stops Dictionary from throwing on a null key, and the ownership check
            // leaves alone an entry another entity has since taken over.
            if (_entityInstanceId != null && _liveEntitiesById.TryGetValue(_entityInstanceId, out var existing) && existing == this)
            {
                _liveEntitiesById.Remove(_entityInstanceId);
            }
        }
    }
}
