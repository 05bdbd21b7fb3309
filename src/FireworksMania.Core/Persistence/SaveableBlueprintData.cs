/*
 * A saved blueprint: the inherited metadata plus the captured entities, empty by default.
 */
using System;
using System.Collections.Generic;

namespace FireworksMania.Core.Persistence
{
    [Serializable]
    public class SaveableBlueprintData : SaveableBlueprintMetaData
    {
        public List<SaveableEntityData> Entities { get; set; } = new List<SaveableEntityData>();
    }
}
