// Stand-in for UnityEngine (Unity): Time, advanced by EngineLoop.Step. Not Unity's code; written for this project's callers.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD;

        public static float time => (float)timeD;
        public static double timeAsDouble => timeD;
        public static float deltaTime { get; internal set; }
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }
}
