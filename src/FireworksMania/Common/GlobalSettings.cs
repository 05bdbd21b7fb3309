/*
 * Static facade over PlayerPrefs for user options. Each property reads its key on every get,
 * supplying a default when the key is missing, and writes it on every set. Booleans are stored as
 * the integers 1 and 0. Three settings raise a static Action with the new value after writing, so
 * listeners can react immediately; the others are only picked up when read.
 * ApplyGlobalSettingsToCoreSettings copies four gameplay toggles into CoreSettings, which is what
 * FireworksManager checks, so changes to those toggles take effect only after that call.
 */
using System;
using FireworksMania.Assets.FireworksMania.Scripts.Common;
using FireworksMania.Core;
using QFSW.QC;
using UnityEngine;

namespace FireworksMania.Common
{
    public static class GlobalSettings
    {
        // Registry keys
        private const string MouseInvertYEnabledKey = "MouseInvertYEnabledKey";
        private const string MouseSensitivityKey = "MouseSensitivity";
        private const string MasterVolumeKey = "MasterVolume";
        private const string AmbientVolumeKey = "AmbientVolume";
        private const string MotionBlurEnabledKey = "MotionBlurEnabled";
        private const string FrameRateLimitKey = "FrameRateLimit";
        private const string AutoDespawnFireworksKey = "AutoDespawnFireworks";
        private const string EnableExplosionPhysicsForcesKey = "EnableExplosionPhysicsForces";
        private const string EnableIgnitionForcesKey = "EnableIgnitionForces";
        private const string EnableCameraShakeKey = "EnableCameraShake";

        #region User settings
        /// <summary>
        /// Invoked after the value is stored; the null-conditional call makes having no subscribers
        /// harmless.
        /// </summary>
        public static Action<bool> OnMouseInvertYEnabledChanged;
        public static bool MouseInvertYEnabled
        {
            // Defaults to 0 (off) when never set; any stored value other than 1 reads as false.
            get => PlayerPrefs.GetInt(MouseInvertYEnabledKey, 0) == 1;
            set
            {
                PlayerPrefs.SetInt(MouseInvertYEnabledKey, value ? 1 : 0);
                OnMouseInvertYEnabledChanged?.Invoke(value);
            }
        }

        public static Action<float> OnLookSensitivityChanged;
        public static float LookSensitivity
        {
            get => PlayerPrefs.GetFloat(MouseSensitivityKey, 1);
            set
            {
                PlayerPrefs.SetFloat(MouseSensitivityKey, value);
                OnLookSensitivityChanged?.Invoke(value);
            }
        }

        public static int FrameRateLimit
        {
            // Defaults to -1 when the key was never written; setting it only stores the value and
            // raises no event.
            get => PlayerPrefs.GetInt(FrameRateLimitKey, -1);
            set => PlayerPrefs.SetInt(FrameRateLimitKey, value);
        }

        public static bool AutoDespawnFireworks
        {
            // These toggles default to 1, so they stay on until the user turns them off.
            get => PlayerPrefs.GetInt(AutoDespawnFireworksKey, 1) == 1;
            set => PlayerPrefs.SetInt(AutoDespawnFireworksKey, value ? 1 : 0);
        }

        public static bool EnableCameraShake
        {
            get => PlayerPrefs.GetInt(EnableCameraShakeKey, 1) == 1;
            set => PlayerPrefs.SetInt(EnableCameraShakeKey, value ? 1 : 0);
        }

        public static bool EnableExplosionPhysicsForces
        {
            get => PlayerPrefs.GetInt(EnableExplosionPhysicsForcesKey, 1) == 1;
            set => PlayerPrefs.SetInt(EnableExplosionPhysicsForcesKey, value ? 1 : 0);
        }
        public static bool EnableIgnitionForces
        {
            get => PlayerPrefs.GetInt(EnableIgnitionForcesKey, 1) == 1;
            set => PlayerPrefs.SetInt(EnableIgnitionForcesKey, value ? 1 : 0);
        }

        public static float MasterVolume
        {
            get => PlayerPrefs.GetFloat(MasterVolumeKey, 1);
            set => PlayerPrefs.SetFloat(MasterVolumeKey, value);
        }

        public static float AmbientVolume
        {
            get => PlayerPrefs.GetFloat(AmbientVolumeKey, 1);
            set => PlayerPrefs.SetFloat(AmbientVolumeKey, value);
        }

        public static Action<bool> OnMotionBlurEnabledChanged;
        public static bool MotionBlurEnabled
        {
            get => PlayerPrefs.GetInt(MotionBlurEnabledKey, 1) == 1;
            set
            {
                PlayerPrefs.SetInt(MotionBlurEnabledKey, value ? 1 : 0);
                OnMotionBlurEnabledChanged?.Invoke(value);
            }
        }

        private const string ModTermsOfUseAcceptedKey = "ModTermsOfUseAccepted_2021-12-10";
        public static bool ModTermsOfUseAccepted
        {
            // Convert.ToBoolean treats any non-zero integer as true, unlike the other booleans
            // here, which require exactly 1.
            get => Convert.ToBoolean(PlayerPrefs.GetInt(ModTermsOfUseAcceptedKey, 0));
            set => PlayerPrefs.SetInt(ModTermsOfUseAcceptedKey, Convert.ToInt32(value));
        }

        #endregion

#region Dev settings

        /// <summary>
        /// A plain static field with no PlayerPrefs backing, so its value lives only in memory.
        /// </summary>
        [CommandDescription("Set or get the current 'GameEvent' or 'Season' in the game. After setting it, restart map to take effect. Note: This setting is reset upon game restart.")]
        public static GameEvents ActiveGameEvents;

#endregion

        /// <summary>
        /// Reads PlayerPrefs once per toggle and copies the result; later changes to these
        /// properties do not reach CoreSettings until this runs again.
        /// </summary>
        public static void ApplyGlobalSettingsToCoreSettings()
        {
            CoreSettings.AutoDespawnFireworks = AutoDespawnFireworks;
            CoreSettings.EnableExplosionPhysicsForces = EnableExplosionPhysicsForces;
            CoreSettings.EnableIgnitionForces = EnableIgnitionForces;
            CoreSettings.EnableCameraShake = EnableCameraShake;
        }
    }
}
