using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    [CreateAssetMenu(fileName = "New Entity Definition Type", menuName = "Fireworks Mania/Entity Definition Type")]
    public class EntityDefinitionType : ScriptableObject
    {
        /// <summary>
        /// Used to uniquely identify this type, e.g. to find the inventory page showing it
        /// </summary>
        [SerializeField] private string _id;

        public string Id => _id;

        private void OnValidate()
        {
            if (string.IsNullOrEmpty(_id))
            {
                Debug.LogError("Missing Id", this);
            }
        }
    }
}
