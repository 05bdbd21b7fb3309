/*
 * Pushes stored global settings into the engine at startup. Awake applies them to core settings;
 * Start first checks that a mixer is assigned, then sets mixer volumes and the frame-rate limit.
 */
using FireworksMania.Common;
using UnityEngine;
using UnityEngine.Audio;

namespace FireworksMania.Initialization
{
    public class GlobalSettingsInitializer : MonoBehaviour
    {
        public AudioMixer MasterAudioMixer;

        private void Awake()
        {
            GlobalSettings.ApplyGlobalSettingsToCoreSettings();
        }

        private void Start()
        {
            if (MasterAudioMixer == null)
            {
                throw new UnityException("Missing initial MasterAudioMixer - game can't start");
            }

            InitializeGameBasedOnSettings();
        }

        private void InitializeGameBasedOnSettings()
        {
            // Linear volume becomes decibels: 1 gives 0 dB, 0.5 about -6 dB, and 0.1 gives -20 dB.
            MasterAudioMixer.SetFloat("MasterVolume", Mathf.Log10(GlobalSettings.MasterVolume) * 20);
            MasterAudioMixer.SetFloat("AmbientVolume", Mathf.Log10(GlobalSettings.AmbientVolume) * 20);
            // A positive limit turns vsync off so that targetFrameRate can take effect. Zero or
            // less turns vsync on; Unity ignores targetFrameRate while vSyncCount is nonzero.
            if (GlobalSettings.FrameRateLimit > 0)
            {
                QualitySettings.vSyncCount = 0;
            }
            else
            {
                QualitySettings.vSyncCount = 1;
            }
            Application.targetFrameRate = GlobalSettings.FrameRateLimit;
        }
    }
}
