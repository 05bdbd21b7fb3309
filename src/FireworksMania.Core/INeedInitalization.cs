using System.Collections;

namespace FireworksMania.Core
{
    /// <summary>
    /// Components in a loaded map (or mod) implementing this are initialized one by one before the player spawns
    /// </summary>
    public interface INeedInitalization
    {
        IEnumerator Initialize();
    }
}
