// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, Screen, QualitySettings, audio settings and UnityEngine.Audio.AudioMixer, written from the calls in src/.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Saved settings: ints and floats by key. Values live in memory, Save() writes them to
    /// FilePath, one "key TAB int|float TAB value" line each, and the first use loads that file.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string filePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        /// <summary>
        /// Stand-in-only setting: the file that Save() writes and the first use loads. Setting it
        /// drops the values held in memory, so the next use loads them from the new file.
        /// </summary>
        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                values = null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out object value) && value is int number ? number : 0;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static float GetFloat(string key)
        {
            return Values.TryGetValue(key, out object value) && value is float number ? number : 0f;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                lines.Add(pair.Value is float number
                    ? $"{pair.Key}\tfloat\t{number.ToString("R", CultureInfo.InvariantCulture)}"
                    : $"{pair.Key}\tint\t{pair.Value}");
            }
            File.WriteAllLines(filePath, lines);
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    foreach (string line in File.Exists(filePath) ? File.ReadAllLines(filePath) : new string[0])
                    {
                        string[] parts = line.Split('\t');
                        values[parts[0]] = parts[1] == "float"
                            ? float.Parse(parts[2], CultureInfo.InvariantCulture)
                            : (object)int.Parse(parts[2], CultureInfo.InvariantCulture);
                    }
                }
                return values;
            }
        }
    }

    /// <summary>
    /// How the window uses the display.
    /// </summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    /// <summary>
    /// A refresh rate as the fraction numerator / denominator hertz.
    /// </summary>
    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
    }

    /// <summary>
    /// A display mode: size in pixels and refresh rate.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
    }

    /// <summary>
    /// One 1920x1080 display at 60 Hz. The window starts at the display size in
    /// FullScreenWindow mode. SetResolution changes the window size and mode only;
    /// currentResolution always reports the display and the requested refresh rate is not kept.
    /// Sizes are stored as given, without checks.
    /// </summary>
    public static class Screen
    {
        private static int windowWidth = 1920;
        private static int windowHeight = 1080;
        private static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static Resolution currentResolution
        {
            get
            {
                return new Resolution
                {
                    width = 1920,
                    height = 1080,
                    refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 }
                };
            }
        }

        public static int width
        {
            get { return windowWidth; }
        }

        public static int height
        {
            get { return windowHeight; }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// True in every mode but Windowed. Setting it picks FullScreenWindow (for true) or
        /// Windowed (for false), whatever the mode was.
        /// </summary>
        public static bool fullScreen
        {
            get { return mode != FullScreenMode.Windowed; }
            set { mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            windowWidth = width;
            windowHeight = height;
            mode = fullscreenMode;
        }

        /// <summary>
        /// Same as the other overload with FullScreenWindow (for true) or Windowed (for false).
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            windowWidth = width;
            windowHeight = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            windowWidth = 1920;
            windowHeight = 1080;
            mode = FullScreenMode.FullScreenWindow;
        }
    }

    /// <summary>
    /// Six quality levels, "Very Low" to "Ultra", starting at 3 ("High"). SetQualityLevel stores
    /// the index as given, without a range check.
    /// </summary>
    public static class QualitySettings
    {
        private static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = 3;

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            level = index;
        }

        internal static void Reset()
        {
            level = 3;
        }
    }

    /// <summary>
    /// The global volume of what the game hears, from 0 to 1.
    /// </summary>
    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// An audio mixer that only remembers the parameter values set on it. Any name is accepted.
    /// </summary>
    public class AudioMixer : UnityEngine.Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>
        /// The value last set under the name; false if it was never set.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }
}
