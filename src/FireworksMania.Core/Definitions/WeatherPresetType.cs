/*
 * Names the weather presets; Unity stores enums as numbers, so Clear_Sky is 0 and Snow 4.
 */
namespace FireworksMania.Core.Definitions
{
    public enum WeatherPresetType
    {
        Clear_Sky,
        Cloudy,
        Foggy,
        Rain,
        Snow
    }
}
