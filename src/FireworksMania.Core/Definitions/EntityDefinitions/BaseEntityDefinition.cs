/*
 * Base asset for an entity, holding an id and a prefab. OnValidate logs an error in the editor
 * whenever the id is empty.
 */
using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    public class BaseEntityDefinition : ScriptableObject
    {
        /// <summary>
        /// Used to uniquely identify this entity, e.g. in blueprints
        /// </summary>
        [SerializeField] private string _id;

        [SerializeField] private GameObject _prefabGameObject;

        public string Id => _id;
        public GameObject PrefabGameObject => _prefabGameObject;

        private void OnValidate()
        {
            if (string.IsNullOrEmpty(_id))
            {
                Debug.LogError("Missing Id", this);
            }
        }
    }
}
