/*
 * Wraps one map source, built-in, mod.io or local mod, chosen by the constructor used; the other
 * two properties stay null. GetModInfo returns the mod info of a mod source, checking mod.io
 * first, and null for a built-in map.
 */
using ModIO;
using UMod;

namespace FireworksMania.Modding
{
    public class MapData
    {
        public MapData(BuildInMapData buildInMapData)
        {
            BuildIn = buildInMapData;
        }
        
        public MapData(ModIoModMapData modIOMod)
        {
            ModIoMod = modIOMod;
        }
        
        public MapData(LocalModMapData localMod)
        {
            LocalMod = localMod;
        }
        
        public BuildInMapData BuildIn { get; }
        public ModIoModMapData ModIoMod { get; }
        public LocalModMapData LocalMod { get; }

        public IModInfo GetModInfo()
        {
            if (ModIoMod != null) return ModIoMod.ModInfo;
            if (LocalMod != null) return LocalMod.ModInfo;
            return null;
        }
    }
}
