// Stand-in for Unity's UnityEngine.Screen, QualitySettings and SystemInfo (CoreModule): a fixed 1920x1080 window whose settings are kept; no display.
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // UnityPlayer.Reset puts the engine-wide settings below back to their start values.
    internal static class EngineSettingsReset
    {
        [ModuleInitializer]
        internal static void Init() => UnityPlayer.Resetting += Reset;

        private static void Reset()
        {
            Screen.SetResolution(1920, 1080, false);
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            QualitySettings.vSyncCount = 1;
            QualitySettings.globalTextureMipmapLimit = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            GUIUtility.systemCopyBuffer = "";
            Physics.queriesHitTriggers = true;
            RenderTexture.ResetAll();
            SceneManagement.SceneManager.ResetActive();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Fixed at 96 here; Unity reports the display's real DPI, or 0 when it cannot tell.
        /// </summary>
        public static float dpi => 96f;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// The new size takes effect at once and is kept as given; Unity applies a resolution
        /// change at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int globalTextureMipmapLimit { get; set; }
    }

    public static class SystemInfo
    {
        // Stable for this machine and user, as a device id is.
        public static string deviceUniqueIdentifier { get; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }
}
