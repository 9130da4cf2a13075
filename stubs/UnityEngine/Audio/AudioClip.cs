// Stand-in for the Unity engine (UnityEngine.AudioClip), written from this game's callers; it holds no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int _samples;
        int _frequency;

        AudioClip() { }

        /// <summary>Length in seconds: samples / frequency.</summary>
        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }
    }
}
