// Stand-in for UnityEngine (Unity): Debug writes each message to the console, marked by its level.
// Not Unity's code; written for this project's callers.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write("[LOG] ", message); }
        public static void LogWarning(object message) { Write("[WARN] ", message); }
        public static void LogError(object message) { Write("[ERROR] ", message); }

        static void Write(string level, object message) { Console.WriteLine(level + (message == null ? "Null" : message.ToString())); }
    }
}
