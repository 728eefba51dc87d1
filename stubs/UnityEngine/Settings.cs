// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, Screen, QualitySettings, audio settings and UnityEngine.Audio.AudioMixer, written from the calls in src/.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Saved settings as typed key/value pairs. Values live in memory; Save() writes them all to
    /// <see cref="FilePath"/>, and the first read or write after start-up (or after FilePath is
    /// set) loads that file if it exists. Each key holds one value of one type: a getter asked for
    /// another type than the one stored returns its default. Unsaved changes are lost when the
    /// process ends or FilePath is set.
    /// File format, UTF-8 text, one entry a line: key TAB type TAB value, where type is int, float
    /// or string, floats are written with the invariant culture and "R", and backslash, tab,
    /// carriage return and newline in keys and strings are written as \\, \t, \r and \n. Lines
    /// that do not parse are skipped.
    /// </summary>
    public static class PlayerPrefs
    {
        private enum ValueKind
        {
            Int,
            Float,
            String
        }

        private struct Entry
        {
            public ValueKind Kind;
            public int IntValue;
            public float FloatValue;
            public string StringValue;
        }

        private static readonly object gate = new object();
        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private static bool loaded;
        private static string filePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        /// <summary>
        /// Stand-in-only setting: the file that Save() writes and the first use loads. Setting it
        /// drops the values held in memory, so the next use loads them from the new file.
        /// </summary>
        public static string FilePath
        {
            get
            {
                lock (gate)
                {
                    return filePath;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("PlayerPrefs.FilePath must name a file.", nameof(value));
                }
                lock (gate)
                {
                    filePath = value;
                    entries.Clear();
                    loaded = false;
                }
            }
        }

        public static void SetInt(string key, int value)
        {
            Store(key, new Entry { Kind = ValueKind.Int, IntValue = value });
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            Entry entry;
            return TryGet(key, ValueKind.Int, out entry) ? entry.IntValue : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Store(key, new Entry { Kind = ValueKind.Float, FloatValue = value });
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            Entry entry;
            return TryGet(key, ValueKind.Float, out entry) ? entry.FloatValue : defaultValue;
        }

        /// <summary>
        /// Stores the string; null is stored as an empty string.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Store(key, new Entry { Kind = ValueKind.String, StringValue = value ?? "" });
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            Entry entry;
            return TryGet(key, ValueKind.String, out entry) ? entry.StringValue : defaultValue;
        }

        public static bool HasKey(string key)
        {
            CheckKey(key);
            lock (gate)
            {
                EnsureLoaded();
                return entries.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            CheckKey(key);
            lock (gate)
            {
                EnsureLoaded();
                entries.Remove(key);
            }
        }

        /// <summary>
        /// Removes every key from memory. The file keeps its old contents until Save().
        /// </summary>
        public static void DeleteAll()
        {
            lock (gate)
            {
                entries.Clear();
                loaded = true;
            }
        }

        /// <summary>
        /// Writes every value held in memory to FilePath, replacing the file and creating its
        /// folder if needed.
        /// </summary>
        public static void Save()
        {
            lock (gate)
            {
                EnsureLoaded();
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<string, Entry> pair in entries)
                {
                    builder.Append(Escape(pair.Key));
                    builder.Append('\t');
                    switch (pair.Value.Kind)
                    {
                        case ValueKind.Int:
                            builder.Append("int\t");
                            builder.Append(pair.Value.IntValue.ToString(CultureInfo.InvariantCulture));
                            break;
                        case ValueKind.Float:
                            builder.Append("float\t");
                            builder.Append(pair.Value.FloatValue.ToString("R", CultureInfo.InvariantCulture));
                            break;
                        default:
                            builder.Append("string\t");
                            builder.Append(Escape(pair.Value.StringValue));
                            break;
                    }
                    builder.Append('\n');
                }

                string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(filePath, builder.ToString(), new UTF8Encoding(false));
            }
        }

        private static void CheckKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        private static void Store(string key, Entry entry)
        {
            CheckKey(key);
            lock (gate)
            {
                EnsureLoaded();
                entries[key] = entry;
            }
        }

        private static bool TryGet(string key, ValueKind kind, out Entry entry)
        {
            CheckKey(key);
            lock (gate)
            {
                EnsureLoaded();
                return entries.TryGetValue(key, out entry) && entry.Kind == kind;
            }
        }

        // Callers hold the lock.
        private static void EnsureLoaded()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            entries.Clear();
            if (!File.Exists(filePath))
            {
                return;
            }

            string[] lines = File.ReadAllText(filePath, Encoding.UTF8).Split('\n');
            foreach (string rawLine in lines)
            {
                string line = rawLine.TrimEnd('\r');
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }

                string key = Unescape(parts[0]);
                Entry entry = new Entry();
                switch (parts[1])
                {
                    case "int":
                        if (!int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out entry.IntValue))
                        {
                            continue;
                        }
                        entry.Kind = ValueKind.Int;
                        break;
                    case "float":
                        if (!float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out entry.FloatValue))
                        {
                            continue;
                        }
                        entry.Kind = ValueKind.Float;
                        break;
                    case "string":
                        entry.Kind = ValueKind.String;
                        entry.StringValue = Unescape(parts[2]);
                        break;
                    default:
                        continue;
                }
                entries[key] = entry;
            }
        }

        private static string Escape(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        private static string Unescape(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    builder.Append(c);
                    continue;
                }
                i++;
                switch (text[i])
                {
                    case 't':
                        builder.Append('\t');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 'n':
                        builder.Append('\n');
                        break;
                    default:
                        builder.Append(text[i]);
                        break;
                }
            }
            return builder.ToString();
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

        /// <summary>
        /// The rate in hertz; 0 when the denominator is 0.
        /// </summary>
        public double value
        {
            get { return denominator == 0 ? 0.0 : (double)numerator / denominator; }
        }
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

        /// <summary>
        /// The level names, indexed by level; a new copy each call.
        /// </summary>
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
    /// The listener component; only the global volume is modelled. volume starts at 1 and is
    /// stored as given.
    /// </summary>
    public sealed class AudioListener : Behaviour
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

        public AudioMixer()
        {
        }

        /// <summary>
        /// Stores the value under the name and returns true.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            parameters[name] = value;
            return true;
        }

        /// <summary>
        /// Gets the value last set under the name; false and 0 if it was never set.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            return parameters.TryGetValue(name, out value);
        }
    }
}
