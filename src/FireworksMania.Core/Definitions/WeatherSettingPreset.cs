/*
 * Groups wind and fog overrides, each an OptionalValue<float> that stays unset unless marked.
 */
using System;
using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    [Serializable]
    public class WeatherSettingPreset
    {
        [SerializeField] private OptionalValue<float> _windSpeed;
        [SerializeField] private OptionalValue<float> _windTurbulence;
        /// <summary>
        /// Wind direction is split into separate X and Y components.
        /// </summary>
        [SerializeField] private OptionalValue<float> _windDirectionX;
        [SerializeField] private OptionalValue<float> _windDirectionY;
        /// <summary>
        /// Two fog densities are kept side by side, each optional on its own.
        /// </summary>
        [SerializeField] private OptionalValue<float> _fogDensity1;
        [SerializeField] private OptionalValue<float> _fogDensity2;

        public OptionalValue<float> WindSpeed => _windSpeed;
        public OptionalValue<float> WindTurbulence => _windTurbulence;
        public OptionalValue<float> WindDirectionX => _windDirectionX;
        public OptionalValue<float> WindDirectionY => _windDirectionY;
        public OptionalValue<float> FogDensity1 => _fogDensity1;
        public OptionalValue<float> FogDensity2 => _fogDensity2;
    }
}
