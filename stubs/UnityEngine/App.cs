// Stand-in for UnityEngine (Unity): Application, its folders and platform from the settings MEINSPIEL_DATA and MEINSPIEL_PLATFORM.
// Not Unity's code; written for this project's callers.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2, Android = 11, LinuxPlayer = 13
    }

    public static class Application
    {
        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MEINSPIEL_DATA");
                return string.IsNullOrEmpty(root) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".meinspiel") : root;
            }
        }

        public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(Root, "persistent")).FullName;
        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        /// <summary>
        /// The identifier is fixed in this stub. Unity takes it from the player settings.
        /// </summary>
        public static string identifier => "com.DefaultCompany.MeinSpiel";
        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("MEINSPIEL_PLATFORM");
                return Enum.TryParse(name, true, out RuntimePlatform p) && Enum.IsDefined(p) ? p : RuntimePlatform.LinuxPlayer;
            }
        }

        public static void Quit() { EngineLoop.RequestQuit(); }
        /// <summary>
        /// This stub only prints the address, while Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[URL] " + url); }
    }
}
