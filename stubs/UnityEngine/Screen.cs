// Stand-in for Unity's Screen, QualitySettings and Cursor: settings holders; a fixed device resolution list and quality names.
// Resolution, fullscreen mode and quality level are kept in PlayerPrefs, as the Unity player keeps them between starts.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        private static readonly Resolution[] _resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };

        /// <summary>
        /// Width and height are the saved prefs, or 1920 x 1080 when none are saved, rather than
        /// the real window size, and change only through SetResolution.
        /// </summary>
        public static int width => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
        public static int height => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)value);
        }
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static Resolution[] resolutions => (Resolution[])_resolutions.Clone();
        /// <summary>
        /// The refresh rate is always 60 here, where Unity reports the display's own rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class QualitySettings
    {
        static QualitySettings()
        {
            Engine.Resetting += Reset;
            Reset();
        }

        private static void Reset()
        {
            vSyncCount = 1;
        }

        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };
        public static int vSyncCount { get; set; }
        public static int GetQualityLevel() => PlayerPrefs.GetInt("UnityGraphicsQuality", 2);
        /// <summary>
        /// applyExpensiveChanges is ignored; the index is clamped to 0 to 3 and saved, so 7 becomes
        /// 3.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => PlayerPrefs.SetInt("UnityGraphicsQuality", Mathf.Clamp(index, 0, names.Length - 1));
    }

    public static class Cursor
    {
        static Cursor()
        {
            Engine.Resetting += Reset;
            Reset();
        }

        private static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }

        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; }
    }
}
