// Stand-in for the Unity engine (UnityEngine.Time), written from this game's callers; advanced by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        /// <summary>
        /// Unlike Unity, deltaTime is not capped by Time.maximumDeltaTime, so a step of any length
        /// passes through.
        /// </summary>
        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
