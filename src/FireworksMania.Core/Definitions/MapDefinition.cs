/*
 * Describes a map as an asset: its display name, the scene it uses, thumbnails, and five groups of
 * settings. Every setting in the groups is an OptionalValue, so a map overrides only what it marks
 * as set. The groups are created in field initializers, so a new asset never holds null groups.
 */
using System;
using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    [CreateAssetMenu(fileName = "New Map Definition", menuName = "Fireworks Mania/Map Definition")]
    public class MapDefinition : ScriptableObject
    {
        [SerializeField] private string _mapName = "Unnamed map";
        /// <summary>
        /// Left empty by default, unlike the map name.
        /// </summary>
        [SerializeField] private string _sceneName;
        [SerializeField] private Sprite[] _thumbnails;

        [Header("Optional settings (unset ones keep the defaults)")]
        [SerializeField] private MapGameSettings _gameSettings = new MapGameSettings();
        [SerializeField] private MapLightingSettings _lightingSettings = new MapLightingSettings();
        [SerializeField] private MapSkySettings _skySettings = new MapSkySettings();
        [SerializeField] private MapTimeSettings _timeSettings = new MapTimeSettings();
        [SerializeField] private MapWeatherSettings _weatherSettings = new MapWeatherSettings();

        public string MapName => _mapName;
        public string SceneName => _sceneName;
        public Sprite[] Thumbnails => _thumbnails;
        public MapGameSettings GameSettings => _gameSettings;
        public MapLightingSettings LightingSettings => _lightingSettings;
        public MapSkySettings SkySettings => _skySettings;
        public MapTimeSettings TimeSettings => _timeSettings;
        public MapWeatherSettings WeatherSettings => _weatherSettings;
    }

    [Serializable]
    public class MapGameSettings
    {
        [SerializeField, Tooltip("Height below which fallen objects are caught")]
        private OptionalValue<float> _objectCatcherDepth;

        public OptionalValue<float> ObjectCatcherDepth => _objectCatcherDepth;
    }

    [Serializable]
    public class MapLightingSettings
    {
        [SerializeField] private OptionalValue<AnimationCurve> _ambientIntensityCurve;
        [SerializeField] private OptionalValue<Gradient> _ambientSkyColorGradient;
        [SerializeField] private OptionalValue<AnimationCurve> _sunIntensityCurve;
        [SerializeField] private OptionalValue<AnimationCurve> _moonIntensityCurve;

        public OptionalValue<AnimationCurve> AmbientIntensityCurve => _ambientIntensityCurve;
        public OptionalValue<Gradient> AmbientSkyColorGradient => _ambientSkyColorGradient;
        public OptionalValue<AnimationCurve> SunIntensityCurve => _sunIntensityCurve;
        public OptionalValue<AnimationCurve> MoonIntensityCurve => _moonIntensityCurve;
    }

    [Serializable]
    public class MapSkySettings
    {
        [SerializeField] private OptionalValue<AnimationCurve> _intensityCurve;
        /// <summary>
        /// The sky can carry both a curve and a single intensity, each set independently.
        /// </summary>
        [SerializeField] private OptionalValue<float> _intensity;

        public OptionalValue<AnimationCurve> IntensityCurve => _intensityCurve;
        public OptionalValue<float> Intensity => _intensity;
    }

    [Serializable]
    public class MapTimeSettings
    {
        [SerializeField, Tooltip("Time of day in hours (0-24)")]
        private OptionalValue<float> _startTimeOfDay;

        public OptionalValue<float> StartTimeOfDay => _startTimeOfDay;
    }

    [Serializable]
    public class MapWeatherSettings
    {
        /// <summary>
        /// The start weather is one of the WeatherPresetType values.
        /// </summary>
        [SerializeField] private OptionalValue<WeatherPresetType> _startWeather;

        public OptionalValue<WeatherPresetType> StartWeather => _startWeather;
    }
}
