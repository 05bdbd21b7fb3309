using System.Collections.Generic;

namespace FireworksMania.Core.Persistence
{
    /// <summary>
    /// Invoked after every entity of a blueprint has been loaded, e.g. to restore references to other entities by their instance id
    /// </summary>
    public interface ISaveablePostActivatedComponent
    {
        void PostActivate(Dictionary<string, SaveableEntity> loadedEntities);
    }
}
