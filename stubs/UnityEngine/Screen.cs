// Part of the stand-in of the Unity engine: the phone's screen and device information.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Screen size from the setting READER_SCREEN_SIZE ("WIDTHxHEIGHT"), else 1280x800; SetResolution
    /// changes it. Turning to a portrait orientation makes it taller than wide, to a landscape one wider.
    /// </summary>
    public sealed class Screen
    {
        static int w = 1280, h = 800;
        static ScreenOrientation orientationValue = ScreenOrientation.LandscapeLeft;

        static Screen()
        {
            string[] size = (Environment.GetEnvironmentVariable("READER_SCREEN_SIZE") ?? string.Empty).Split('x');
            int sw, sh;
            if (size.Length == 2 && int.TryParse(size[0], out sw) && int.TryParse(size[1], out sh) && sw > 0 && sh > 0) { w = sw; h = sh; }
        }

        public static int width { get { return w; } }
        public static int height { get { return h; } }
        /// <summary>
        /// The refresh rate is always 60 here, while Unity reports the display's own rate.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = w, height = h, refreshRate = 60 }; } }

        /// <summary>
        /// This takes effect at once and ignores fullscreen, unlike Unity, where width and height
        /// change only once the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }

        public static ScreenOrientation orientation
        {
            get { return orientationValue; }
            set
            {
                orientationValue = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && w > h) || (landscape && h > w)) { int t = w; w = h; h = t; }
            }
        }

        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3,
    }

    public enum iPhoneScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3,
    }

    public sealed class iPhoneSettings
    {
        public static iPhoneScreenOrientation screenOrientation
        {
            get { return (iPhoneScreenOrientation)Screen.orientation; }
            set { Screen.orientation = (ScreenOrientation)value; }
        }
    }

    public sealed class SystemInfo
    {
        /// <summary>
        /// This is a fixed string here, unlike Unity, which reports the running device's system and
        /// version.
        /// </summary>
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
    }

    /// <summary>The asset bundle cache; bundles hold nothing here, so it stays empty.</summary>
    public sealed class Caching
    {
        public static bool enabled { get; set; } = true;
        public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;
        public static long spaceOccupied { get { return 0; } }
        public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }
        public static bool CleanCache() { return true; }
    }
}
