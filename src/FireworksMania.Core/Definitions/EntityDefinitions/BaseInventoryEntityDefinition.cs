using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    /// <summary>
    /// Adds inventory display data to an entity definition. The item name reads "Unnamed item"
    /// until it is set in the inspector.
    /// </summary>
    public class BaseInventoryEntityDefinition : BaseEntityDefinition
    {
        [Header("Inventory")]
        [SerializeField] private string _itemName = "Unnamed item";
        [SerializeField] private Sprite _icon;
        [SerializeField] private EntityDefinitionType _entityDefinitionType;

        public string ItemName => _itemName;
        public Sprite Icon => _icon;
        public EntityDefinitionType EntityDefinitionType => _entityDefinitionType;
    }
}
