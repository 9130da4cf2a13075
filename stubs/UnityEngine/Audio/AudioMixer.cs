// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer, AudioMixerSnapshot, AudioMixerGroup), written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();

        /// <summary>Builder call: exposes a parameter with its starting value.</summary>
        public void ExposeFloat(string name, float value) => _exposed[name] = value;

        /// <summary>False when the parameter is not exposed.</summary>
        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name, out value);

        /// <summary>False (and nothing set) when the parameter is not exposed.</summary>
        public bool SetFloat(string name, float value)
        {
            if (!_exposed.ContainsKey(name)) return false;
            _exposed[name] = value;
            return true;
        }

        /// <summary>The snapshot last transitioned to, and the time it was asked to take.</summary>
        public AudioMixerSnapshot snapshot { get; internal set; }
        public float snapshotTransitionTime { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>The mixer the snapshot belongs to (set by the builder).</summary>
        public AudioMixer audioMixer { get; set; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer == null) return;
            audioMixer.snapshot = this;
            audioMixer.snapshotTransitionTime = timeToReach;
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
