// Stand-in for Enviro 3's modules and settings: plain state that the game reads and writes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Enviro
{
    [Serializable]
    public class EnviroTimeSettings
    {
        public bool simulate = true;
        public float cycleLengthInMinutes = 120f;
    }

    [Serializable]
    public class EnviroTimeModule
    {
        public EnviroTimeSettings Settings = new EnviroTimeSettings();
        [SerializeField]
        private double _timeOfDay = 12d;

        private int TotalMinutes => (int)Math.Floor(_timeOfDay * 60d + 1e-3);
        public int hours => TotalMinutes / 60 % 24;
        public int minutes => TotalMinutes % 60;

        public void SetTimeOfDay(float hours)
        {
            _timeOfDay = (hours % 24d + 24d) % 24d;
        }

        public void UpdateSunAndMoonPosition()
        {
        }

        internal void Simulate(float deltaTime)
        {
            if (Settings.simulate && Settings.cycleLengthInMinutes > 0f)
            {
                _timeOfDay = ((_timeOfDay + deltaTime * 24d / (Settings.cycleLengthInMinutes * 60d)) % 24d + 24d) % 24d;
            }
        }
    }

    [Serializable]
    public class EnviroEnvironmentOverride
    {
        public float windSpeed;
        public float windTurbulence;
        public float windDirectionX;
        public float windDirectionY;
    }

    [Serializable]
    public class EnviroFogOverride
    {
        public float fogDensity;
        public float fogDensity2;
    }

    [Serializable]
    public class EnviroWeatherType
    {
        public string name = "";
        public EnviroEnvironmentOverride environmentOverride = new EnviroEnvironmentOverride();
        public EnviroFogOverride fogOverride = new EnviroFogOverride();
    }

    [Serializable]
    public class EnviroWeatherSettings
    {
        public List<EnviroWeatherType> weatherTypes = new List<EnviroWeatherType>
        {
            new EnviroWeatherType { name = "Clear Sky", environmentOverride = { windSpeed = 0.1f, windTurbulence = 0.1f }, fogOverride = { fogDensity = 0.002f, fogDensity2 = 0.002f } },
            new EnviroWeatherType { name = "Cloudy 1", environmentOverride = { windSpeed = 0.3f, windTurbulence = 0.2f }, fogOverride = { fogDensity = 0.004f, fogDensity2 = 0.004f } },
            new EnviroWeatherType { name = "Foggy", environmentOverride = { windSpeed = 0.1f, windTurbulence = 0.1f }, fogOverride = { fogDensity = 0.03f, fogDensity2 = 0.02f } },
            new EnviroWeatherType { name = "Rain", environmentOverride = { windSpeed = 0.5f, windTurbulence = 0.4f }, fogOverride = { fogDensity = 0.01f, fogDensity2 = 0.008f } },
            new EnviroWeatherType { name = "Snow", environmentOverride = { windSpeed = 0.3f, windTurbulence = 0.3f }, fogOverride = { fogDensity = 0.01f, fogDensity2 = 0.008f } }
        };
    }

    [Serializable]
    public class EnviroWeatherModule
    {
        public EnviroWeatherSettings Settings = new EnviroWeatherSettings();
        public EnviroWeatherType targetWeatherType;

        public EnviroWeatherModule()
        {
            targetWeatherType = Settings.weatherTypes[0];
        }

        public void ChangeWeather(string name)
        {
            var weatherType = Settings.weatherTypes.Find(x => x.name == name);
            if (weatherType == null)
            {
                Debug.LogWarning($"Enviro: weather type '{name}' not found");
                return;
            }
            targetWeatherType = weatherType;
        }

        public void LoadModuleValues()
        {
        }

        public void UpdateModule()
        {
        }
    }

    [Serializable]
    public class EnviroLightingSettings
    {
        public AnimationCurve ambientIntensityCurve = new AnimationCurve();
        public Gradient ambientSkyColorGradient = new Gradient();
        public AnimationCurve sunIntensityCurve = new AnimationCurve();
        public AnimationCurve moonIntensityCurve = new AnimationCurve();
    }

    [Serializable]
    public class EnviroLightingModule
    {
        public EnviroLightingSettings Settings = new EnviroLightingSettings();

        public void UpdateModule()
        {
        }
    }

    [Serializable]
    public class EnviroSkySettings
    {
        public AnimationCurve intensityCurve = new AnimationCurve();
        public float intensity = 1f;
    }

    [Serializable]
    public class EnviroSkyModule
    {
        public EnviroSkySettings Settings = new EnviroSkySettings();

        public void SetupSkybox()
        {
        }
    }

    [Serializable]
    public class EnviroFogModule
    {
        public void UpdateModule()
        {
        }
    }

    [Serializable]
    public class EnviroAudioModule
    {
        public void CreateAudio()
        {
        }

        public void UpdateModule()
        {
        }
    }

    [Serializable]
    public class EnviroVolumetricCloudsModule
    {
        public void UpdateModule()
        {
        }
    }

    [Serializable]
    public class EnviroQuality
    {
        public string name = "";
    }

    [Serializable]
    public class EnviroQualitySettings
    {
        public List<EnviroQuality> Qualities = new List<EnviroQuality>
        {
            new EnviroQuality { name = "Low" },
            new EnviroQuality { name = "Medium" },
            new EnviroQuality { name = "High" }
        };
        public EnviroQuality defaultQuality;

        public EnviroQualitySettings()
        {
            defaultQuality = Qualities[1];
        }
    }

    [Serializable]
    public class EnviroQualityModule
    {
        public EnviroQualitySettings Settings = new EnviroQualitySettings();

        public void UpdateModule()
        {
        }
    }
}
