// Stand-in for the game engine (not rebuilt): the player's platform, log, preferences, screen and
// the plain value types. Application.platform, Screen and systemLanguage can be set, as a device
// would have them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        WindowsEditor,
        LinuxPlayer,
        IPhonePlayer,
        Android,
        WP8Player,
        MetroPlayerX86,
        MetroPlayerX64,
        MetroPlayerARM
    }

    public enum SystemLanguage
    {
        English,
        Russian,
        German,
        French,
        Italian,
        Spanish,
        Chinese,
        Korean,
        Japanese,
        Portuguese,
        Unknown
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "engine-stand-in");
        public static SystemLanguage systemLanguage = LanguageOf(CultureInfo.CurrentUICulture);
        public static string loadedLevelName = string.Empty;
        public static List<string> openedURLs = new List<string>();
        public static bool isQuitRequested;

        // The machine's culture gives the system language, as a device's settings do.
        private static SystemLanguage LanguageOf(CultureInfo culture)
        {
            foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
            {
                if (culture.EnglishName.StartsWith(language.ToString()))
                    return language;
            }
            return SystemLanguage.Unknown;
        }

        public static void LoadLevel(string name)
        {
            Debug.Log("Application.LoadLevel: " + name);
            loadedLevelName = name;
            EngineStandIn.UnloadScene();
        }

        /// <summary>
        /// Only records the address; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            openedURLs.Add(url);
        }

        /// <summary>
        /// Only raises the flag; Unity ends the player.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            isQuitRequested = true;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild = false;
        public static List<string> lines = new List<string>();

        /// <summary>
        /// Keeps the line in lines, unlike Unity, which writes it to the console and log file.
        /// </summary>
        public static void Log(object message)
        {
            lines.Add(message == null ? "Null" : message.ToString());
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return Environment.StackTrace;
        }
    }

    // Kept in a file under persistentDataPath, as the engine keeps them across runs.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        /// <summary>
        /// Writes the file at every change, unlike Unity, which writes preferences on
        /// PlayerPrefs.Save or at quit.
        /// </summary>
        private static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        private static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        /// <summary>
        /// Parses any stored text, so a key set with SetString("7") reads as 7, where Unity gives
        /// the default for a key of another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            string value;
            int result;
            return Values.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }
    }

    public static class Screen
    {
        public static int width = 640;
        public static int height = 960;
    }

    public static class Time
    {
        /// <summary>
        /// A fixed step unless a test sets it; Unity measures it each frame.
        /// </summary>
        public static float deltaTime = 1.0f / 30.0f;
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1, 1, 1); }
        }
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    public enum TextAlignment
    {
        Center
    }
}
