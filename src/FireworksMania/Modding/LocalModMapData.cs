/*
 * Holds a locally available mod's UMod info and its location as a Uri; MapData uses it as a map
 * source and ModIoModMapData extends it.
 */
using System;
using UMod;

namespace FireworksMania.Modding
{
    public class LocalModMapData
    {
        public LocalModMapData(IModInfo modInfo, Uri modPath)
        {
            ModInfo = modInfo;
            ModPath = modPath;
        }
        
        public IModInfo ModInfo { get; set; }
        public Uri ModPath { get; set; }
    }
}
