/*
 * Serializable snapshot of one entity: instance id, definition id and transform, with rotation and
 * scale defaulting to identity (0,0,0,1) and (1,1,1).
 */
using System;

namespace FireworksMania.Core.Persistence
{
    [Serializable]
    public class SaveableEntityData
    {
        public string EntityInstanceId { get; set; }
        public string EntityDefinitionId { get; set; }
        public SerializableVector3 Position { get; set; }
        public SerializableQuaternion Rotation { get; set; } = new SerializableQuaternion(0f, 0f, 0f, 1f);
        public SerializableVector3 Scale { get; set; } = new SerializableVector3(1f, 1f, 1f);
    }
}
