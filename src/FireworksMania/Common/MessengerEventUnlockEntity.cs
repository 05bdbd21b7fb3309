/*
 * Read-only message pairing an entity id string with an UnlockTypes value, both fixed when the
 * message is constructed.
 */
using FireworksMania.Interactions;

namespace FireworksMania.Common
{
    internal class MessengerEventUnlockEntity
    {
        public MessengerEventUnlockEntity(string entityId, UnlockTypes type)
        {
            EntityId = entityId;
            Type = type;
        }

        public string EntityId { get; }
        public UnlockTypes Type { get; }
    }
}
