// Stand-in for Unity's Time: moved by Host.Frame(dt) only, never by the wall clock.
namespace UnityEngine
{
    /// <summary>
    /// Game and real time advance together and unscaled, whereas Unity scales deltaTime by
    /// timeScale.
    /// </summary>
    public static class Time
    {
        internal static double _time, _real;
        internal const float fixedDeltaTime = 0.02f;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get { return (float)_time; } }
        public static float realtimeSinceStartup { get { return (float)_real; } }

        internal static void Advance(float dt) { deltaTime = unscaledDeltaTime = dt; _time += dt; _real += dt; }
        internal static void Reset() { deltaTime = unscaledDeltaTime = 0f; _time = _real = 0; }
    }
}
