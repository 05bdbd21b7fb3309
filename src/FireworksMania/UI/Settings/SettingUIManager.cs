/*
 * Binds the settings panel's controls to GlobalSettings and the engine. Unity runs OnEnable before
 * the first Start, so the resolution list is built before Start creates the dropdown options from
 * it. Start builds the dropdown options, attaches listeners and pushes the stored audio volumes to
 * the mixer once. OnEnable re-reads the current values into most controls each time the panel is
 * shown. Dropdown and toggle listeners only record pending choices in private fields. Apply writes
 * everything to GlobalSettings, the screen, quality and audio, and then calls
 * ApplyGlobalSettingsToCoreSettings.
 */
using DestroyIt;
using Enviro;
using FireworksMania.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FireworksMania.UI.Settings
{
    public class SettingUIManager : MonoBehaviour
    {
        [Header("Graphics")]
        public TMP_Dropdown QualityDropDown;
        public TMP_Dropdown ResolutionDropDown;
        public Slider FrameRateLimitSlider;
        public Toggle FullscreenToggle;
        public Toggle MotionBlurToggle;
        public Toggle MouseInvertYToggle;

        [Header("Gameplay")]
        public Toggle AutoDespawnFireworksToggle;
        public Toggle EnableExplosionPhysicsForcesToggle;
        public Toggle EnableIgnitionForcesToggle;
        public Toggle EnableCameraShakeToggle;

        [Header("Mouse")]
        public Slider MouseSensitivitySlider;

        [Header("Audio")]
        public AudioMixer MasterAudioMixer;
        public Slider MasterVolumeSlider;
        public Slider AmbientVolumeSlider;

        /// <summary>
        /// Pending choices written by the dropdown listeners and read only by
        /// ApplyGraphicsSettings; both start at 0.
        /// </summary>
        private int _selectedQualityIndex;
        private int _selectedResolutionIndex;
        /// <summary>
        /// Rebuilt on every OnEnable, with one entry per width and height pair.
        /// </summary>
        private Resolution[] _resolutions;

        /// <summary>
        /// Exposed parameter names on MasterAudioMixer that SetVolumeOnAudioMixer writes to.
        /// </summary>
        private string _masterVolumeParameterName = "MasterVolume";
        private string _ambientVolumeParameterName = "AmbientVolume";

        /// <summary>
        /// Pending fullscreen choice, kept in sync with FullscreenToggle by the listener attached
        /// in SetupFullscreenToggle.
        /// </summary>
        private bool _selectedIsFullscreen = true;

        private void Start()
        {
            Debug.Log($"Initial resolution '{Screen.width}x{Screen.height}', Fullscreen = '{Screen.fullScreen}', FullscreenMode = '{Screen.fullScreenMode}'");

            SetupQualityDropDown();
            SetupMotionBlur();
            SetupMouseInvertY();
            SetupResolutionDropDown();
            SetupFrameRateLimitSlider();
            SetupFullscreenToggle();
            SetupMasterAudioSlider();
            SetupAmbientAudioSlider();
        }

        /// <summary>
        /// Runs before Start on first activation, so _resolutions is ready for
        /// SetupResolutionDropDown. It runs again on each later activation to show current values.
        /// MotionBlurToggle and the frame rate and volume sliders are not refreshed here, so they
        /// keep their last shown values.
        /// </summary>
        private void OnEnable()
        {
            _resolutions = GetDistinctResolutionsWithoutRefreshRate();

            RefreshQualityDropdown();
            RefreshResolutionDropdown();
            RefreshFullscreenToggle();
            RefreshAutoDespawnFireworksToggle();
            RefreshMouseSensitivitySlider();
            RefreshMouseInvertYToggle();
            RefreshAutoDespawnFireworksToggle();
            RefreshExplosionPhysicsForcesToggle();
            RefreshIgnitionForcesToggle();
            RefreshCameraShakeToggle();
        }

        private void SetupMotionBlur()
        {
            MotionBlurToggle.isOn = GlobalSettings.MotionBlurEnabled;
        }

        private void SetupMouseInvertY()
        {
            MouseInvertYToggle.isOn = GlobalSettings.MouseInvertYEnabled;
        }

        /// <summary>
        /// Moves the slider to the stored volume and applies it to the mixer immediately, so the
        /// stored level takes effect at start without pressing Apply.
        /// </summary>
        private void SetupMasterAudioSlider()
        {
            float currentMasterVolume = GlobalSettings.MasterVolume;
            MasterVolumeSlider.value = currentMasterVolume;
            SetVolumeOnAudioMixer(currentMasterVolume, _masterVolumeParameterName);
        }

        private void SetupAmbientAudioSlider()
        {
            float currentAmbientVolume = GlobalSettings.AmbientVolume;
            AmbientVolumeSlider.value = currentAmbientVolume;
            SetVolumeOnAudioMixer(currentAmbientVolume, _ambientVolumeParameterName);
        }

        private void RefreshMouseInvertYToggle()
        {
            MouseInvertYToggle.isOn = GlobalSettings.MouseInvertYEnabled;
        }

        private void RefreshMouseSensitivitySlider()
        {
            MouseSensitivitySlider.value = GlobalSettings.LookSensitivity;
        }

        private void RefreshResolutionDropdown()
        {
            ResolutionDropDown.value = GetCurrentResolutionIndex();
        }

        private void RefreshFullscreenToggle()
        {
            FullscreenToggle.isOn = Screen.fullScreen;
        }

        private void RefreshQualityDropdown()
        {
            QualityDropDown.value = QualitySettings.GetQualityLevel();
        }

        /// <summary>
        /// The listener is attached before the toggle is refreshed. Because setting isOn raises
        /// onValueChanged, later refreshes also update _selectedIsFullscreen.
        /// </summary>
        private void SetupFullscreenToggle()
        {
            FullscreenToggle.onValueChanged.AddListener(selected =>
            {
                _selectedIsFullscreen = selected;
            });

            _selectedIsFullscreen = Screen.fullScreen; // set initial value
            RefreshFullscreenToggle(); // initialize with initial value
        }

        private void RefreshIgnitionForcesToggle()
        {
            EnableIgnitionForcesToggle.isOn = GlobalSettings.EnableIgnitionForces;
        }

        private void RefreshCameraShakeToggle()
        {
            EnableCameraShakeToggle.isOn = GlobalSettings.EnableCameraShake;
        }

        private void RefreshExplosionPhysicsForcesToggle()
        {
            EnableExplosionPhysicsForcesToggle.isOn = GlobalSettings.EnableExplosionPhysicsForces;
        }

        private void RefreshAutoDespawnFireworksToggle()
        {
            AutoDespawnFireworksToggle.isOn = GlobalSettings.AutoDespawnFireworks;
        }


        private void SetupFrameRateLimitSlider()
        {
            FrameRateLimitSlider.value = GlobalSettings.FrameRateLimit;
        }

        /// <summary>
        /// Uses _resolutions, which OnEnable has already filled. Option i is labelled from
        /// _resolutions[i], so dropdown indexes map directly onto that array.
        /// </summary>
        private void SetupResolutionDropDown()
        {
            ResolutionDropDown.ClearOptions();
            var resolutionOptions = new List<TMP_Dropdown.OptionData>();

            foreach (var currentResolution in _resolutions)
            {
                resolutionOptions.Add(new TMP_Dropdown.OptionData($"{currentResolution.width}x{currentResolution.height}"));
            }

            ResolutionDropDown.options = resolutionOptions.ToList();

            ResolutionDropDown.onValueChanged.AddListener(delegate (int index)
            {
                _selectedResolutionIndex = index;
            });

            RefreshResolutionDropdown();
        }

        /// <summary>
        /// Finds the entry matching the current window size; if nothing matches, it logs a warning
        /// and returns 0, the first entry.
        /// </summary>
        private int GetCurrentResolutionIndex()
        {
            for (int i = 0; i < _resolutions.Count(); i++)
            {
                if (_resolutions[i].width == Screen.width && _resolutions[i].height == Screen.height)
                {
                    return i;
                }
            }

            Debug.LogWarning($"Unable to find CurrentResolutionIndex for resolution, '{Screen.width}x{Screen.height}', falling back to lowest resolution");
            return 0;
        }

        /// <summary>
        /// The options are taken straight from QualitySettings.names, so a dropdown index equals a
        /// quality level index.
        /// </summary>
        private void SetupQualityDropDown()
        {
            QualityDropDown.ClearOptions();
            List<TMP_Dropdown.OptionData> qualityOptions = new List<TMP_Dropdown.OptionData>();
            var qualityLevels = QualitySettings.names;

            for (var i = 0; i < qualityLevels.Length; i++)
            {
                qualityOptions.Add(new TMP_Dropdown.OptionData(qualityLevels[i]));
            }

            QualityDropDown.options = qualityOptions;

            QualityDropDown.onValueChanged.AddListener(delegate (int index)
            {
                _selectedQualityIndex = index;
            });

            RefreshQualityDropdown();
        }

        /// <summary>
        /// Screen.resolutions lists a size once per refresh rate. Keeping only width and height
        /// lets Distinct merge them, so 1920x1080 at 60 Hz and at 144 Hz become one entry. Distinct
        /// keeps the first occurrence, so the original order is preserved.
        /// </summary>
        private Resolution[] GetDistinctResolutionsWithoutRefreshRate()
        {
            return Screen.resolutions.Select(x => new Resolution { width = x.width, height = x.height }).Distinct().ToArray();
        }

        /// <summary>
        /// Each step writes into GlobalSettings or the engine; ApplyGlobalSettingsToCoreSettings
        /// runs last so it sees every updated value.
        /// </summary>
        public void Apply()
        {
            ApplyGraphicsSettings();
            ApplyFrameRateLimitSettings();
            ApplyMotionBlurSettings();
            ApplyMouseInvertY();
            ApplyMouseSensitivity();
            ApplyMasterAudioVolume();
            ApplyAmbientAudioVolume();
            ApplyAutoDespawnFireworks();
            ApplyExplosionPhysicsForces();
            ApplyIgnitionForces();
            ApplyCameraShake();

            GlobalSettings.ApplyGlobalSettingsToCoreSettings();

            Debug.Log($"Appled Settings resolution '{Screen.currentResolution}', Fullscreen = '{Screen.fullScreen}', FullscreenMode = '{Screen.fullScreenMode}', FrameRateLimit = '{FrameRateLimitSlider.value}'");
        }

        private void ApplyIgnitionForces()
        {
            GlobalSettings.EnableIgnitionForces = EnableIgnitionForcesToggle.isOn;
        }

        private void ApplyCameraShake()
        {
            GlobalSettings.EnableCameraShake = EnableCameraShakeToggle.isOn;
        }

        private void ApplyExplosionPhysicsForces()
        {
            GlobalSettings.EnableExplosionPhysicsForces = EnableExplosionPhysicsForcesToggle.isOn;
        }

        private void ApplyAutoDespawnFireworks()
        {
            GlobalSettings.AutoDespawnFireworks = AutoDespawnFireworksToggle.isOn;
        }

        private void ApplyMouseInvertY()
        {
            // Assigned only when the value differs from the stored one.
            if (GlobalSettings.MouseInvertYEnabled != MouseInvertYToggle.isOn)
            {
                GlobalSettings.MouseInvertYEnabled = MouseInvertYToggle.isOn;
            }
        }

        private void ApplyMotionBlurSettings()
        {
            if (GlobalSettings.MotionBlurEnabled != MotionBlurToggle.isOn)
            {
                GlobalSettings.MotionBlurEnabled = MotionBlurToggle.isOn;
            }
        }

        private void ApplyMouseSensitivity()
        {
            GlobalSettings.LookSensitivity = MouseSensitivitySlider.value;
        }

        /// <summary>
        /// Applies the pending quality level and resolution, then picks an Enviro quality preset.
        /// </summary>
        private void ApplyGraphicsSettings()
        {
            // Used only when the pending index falls outside _resolutions, for example when the
            // array is empty.
            var defaultResolution = new Resolution
            {
                height = 360,
                width = 640,
                refreshRate = 30
            };

            if (_selectedResolutionIndex >= 0 && _selectedResolutionIndex < _resolutions.Count())
            {
                defaultResolution = _resolutions[_selectedResolutionIndex];
            }

            QualitySettings.SetQualityLevel(_selectedQualityIndex);
            // A true fullscreen choice always selects ExclusiveFullScreen; otherwise the game runs
            // windowed.
            Screen.SetResolution(defaultResolution.width, defaultResolution.height, _selectedIsFullscreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed);

            // Enviro presets are capped at index 2: quality levels 0 and 1 map to Qualities[0] and
            // Qualities[1], and level 2 or higher, such as 4, maps to Qualities[2].
            if (_selectedQualityIndex >= 2)
                EnviroManager.instance.Quality.Settings.defaultQuality =
                    EnviroManager.instance.Quality.Settings.Qualities[2];
            else
                EnviroManager.instance.Quality.Settings.defaultQuality =
                    EnviroManager.instance.Quality.Settings.Qualities[_selectedQualityIndex];
        }

        /// <summary>
        /// The slider value is rounded to an int.
        /// </summary>
        private void ApplyFrameRateLimitSettings()
        {
            var frameRateLimit = Convert.ToInt32(FrameRateLimitSlider.value);
            // Example: 60 turns VSync off and sets targetFrameRate to 60, while 0 turns VSync on
            // and passes 0 through as the target.
            if (frameRateLimit is > 0)
            {
                // VSync is either applied (1:native monitor FPS) or Target-FPS, never both
                QualitySettings.vSyncCount = 0;
            }
            else
            {
                QualitySettings.vSyncCount = 1;
            }

            Application.targetFrameRate = frameRateLimit;
            GlobalSettings.FrameRateLimit = frameRateLimit;
        }

        private void ApplyMasterAudioVolume()
        {
            GlobalSettings.MasterVolume = MasterVolumeSlider.value;
            SetVolumeOnAudioMixer(MasterVolumeSlider.value, _masterVolumeParameterName);
        }

        private void ApplyAmbientAudioVolume()
        {
            GlobalSettings.AmbientVolume = AmbientVolumeSlider.value;
            SetVolumeOnAudioMixer(AmbientVolumeSlider.value, _ambientVolumeParameterName);
        }

        /// <summary>
        /// Converts a linear slider value to decibels as 20 times log10. For example, 1 gives 0 dB,
        /// 0.5 gives about -6 dB and 0.1 gives -20 dB.
        /// </summary>
        private void SetVolumeOnAudioMixer(float volumeAsRawFloat, string parameterName)
        {
            MasterAudioMixer.SetFloat(parameterName, Mathf.Log10(volumeAsRawFloat) * 20);
        }
    }
}
