// Stand-in for the Unity engine (UnityEngine.AudioListener), written from this game's callers.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        static AudioListener() { EngineHost.Resetting += () => pause = false; }

        /// <summary>While true every AudioSource stands still, except those with ignoreListenerPause.</summary>
        public static bool pause { get; set; }
    }
}
