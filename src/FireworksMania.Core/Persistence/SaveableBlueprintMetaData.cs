/*
 * Serializable header fields of a blueprint; SaveableBlueprintData inherits them and adds the
 * entity list.
 */
using System;

namespace FireworksMania.Core.Persistence
{
    [Serializable]
    public class SaveableBlueprintMetaData
    {
        public string Author { get; set; }
        public string GameVersion { get; set; }
        public string Map { get; set; }
        public string Description { get; set; }
        public DateTime ModifiedUtc { get; set; }
    }
}
