/*
 * Local mod map data extended with the mod.io ModProfile of the mod.
 */
using ModIO;
using System;
using UMod;

namespace FireworksMania.Modding
{
    public class ModIoModMapData : LocalModMapData
    {
        public ModIoModMapData(ModProfile modProfile, IModInfo modInfo, Uri modPath)
         : base(modInfo, modPath)
        {
            ModProfile = modProfile;
        }
        
        public ModProfile ModProfile { get; set; }
    }
}
