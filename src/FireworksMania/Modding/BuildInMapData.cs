/*
 * Wraps a built-in map's MapDefinition so that MapData can hold it as a map source.
 */
using FireworksMania.Core.Definitions;

namespace FireworksMania.Modding
{
    public class BuildInMapData
    {
        public BuildInMapData(MapDefinition mapDefinition)
        {
            MapDefinition = mapDefinition;
        }
        
        public MapDefinition MapDefinition { get; set; }
    }
}
