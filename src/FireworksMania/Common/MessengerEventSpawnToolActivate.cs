/*
 * Message that wraps the BaseEntityDefinition passed in as itemToSpawn and exposes it as Item,
 * which only this class can reassign.
 */
using FireworksMania.Core.Definitions.EntityDefinitions;

namespace FireworksMania.Common
{
    internal class MessengerEventSpawnToolActivate
    {
        public MessengerEventSpawnToolActivate(BaseEntityDefinition itemToSpawn)
        {
            Item = itemToSpawn;
        }

        public BaseEntityDefinition Item { get; private set; }
    }
}
