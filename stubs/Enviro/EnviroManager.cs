// Stand-in for Enviro 3 (sky/weather renderer): the manager with its modules; time of day advances while simulate is on.
using System;
using UnityEngine;

namespace Enviro
{
    public class EnviroManager : MonoBehaviour
    {
        public static EnviroManager instance { get; private set; }

        public EnviroTimeModule Time = new EnviroTimeModule();
        public EnviroWeatherModule Weather = new EnviroWeatherModule();
        public EnviroLightingModule Lighting = new EnviroLightingModule();
        public EnviroSkyModule Sky = new EnviroSkyModule();
        public EnviroFogModule Fog = new EnviroFogModule();
        public EnviroAudioModule Audio = new EnviroAudioModule();
        public EnviroVolumetricCloudsModule VolumetricClouds = new EnviroVolumetricCloudsModule();
        public EnviroQualityModule Quality = new EnviroQualityModule();

        public event Action OnDayTime;
        public event Action OnNightTime;

        [NonSerialized]
        private bool _wasNight;

        static EnviroManager()
        {
            Engine.Resetting += () => instance = null;
        }

        public bool isNight => Time.hours < 6 || Time.hours >= 18;

        private void Awake()
        {
            instance = this;
            _wasNight = isNight;
        }

        private void Update()
        {
            Time.Simulate(UnityEngine.Time.deltaTime);
            if (isNight != _wasNight)
            {
                _wasNight = isNight;
                if (_wasNight)
                {
                    OnNightTime?.Invoke();
                }
                else
                {
                    OnDayTime?.Invoke();
                }
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }
}
