// Stand-in for the Unity engine (UnityEngine.AudioSource), written from this game's callers; nothing is rendered,
// each start is reported through EngineHost.SoundStarted.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        enum State { Stopped, Scheduled, Playing }

        const float Epsilon = 1e-5f; // float steps that add up to a length count as reaching it

        State _state;
        float _delay;                                       // seconds left while Scheduled
        readonly List<float> _oneShots = new List<float>(); // seconds left of each PlayOneShot

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float panStereo { get; set; }
        /// <summary>Kept as set; the stand-in never starts a source by itself.</summary>
        public bool playOnAwake { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Playback position in seconds.</summary>
        public float time { get; set; }

        /// <summary>True while playing, while waiting out a PlayDelayed delay, or while a one-shot sounds.</summary>
        public bool isPlaying => _state == State.Playing || _state == State.Scheduled || _oneShots.Count > 0;

        public void Play()
        {
            if (clip == null) return;
            if (_state == State.Playing) time = 0f; // playing again restarts
            Begin();
        }

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            if (delay <= 0f) { Play(); return; }
            if (_state == State.Playing) time = 0f;
            _state = State.Scheduled;
            _delay = delay;
        }

        public void Stop()
        {
            _state = State.Stopped;
            time = 0f;
            _oneShots.Clear();
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            _oneShots.Add(clip.length);
            EngineHost.ReportSound(this, clip);
        }

        void Begin()
        {
            _state = State.Playing;
            _delay = 0f;
            EngineHost.ReportSound(this, clip);
        }

        // Audio runs on its own clock: unscaled time, scaled by pitch; it stands still while the listener is paused.
        internal override void EngineUpdate()
        {
            if (AudioListener.pause && !ignoreListenerPause) return;
            float dt = Time.unscaledDeltaTime;
            float rate = Math.Abs(pitch);

            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                _oneShots[i] -= dt * rate;
                if (_oneShots[i] <= Epsilon) _oneShots.RemoveAt(i);
            }

            if (_state == State.Scheduled)
            {
                _delay -= dt;
                if (_delay > Epsilon) return;
                dt = Math.Max(0f, -_delay); // the part of the frame after the start
                Begin();
            }
            if (_state != State.Playing) return;
            if (clip == null) { Stop(); return; }

            float length = clip.length;
            time += dt * rate;
            if (time < length - Epsilon) return;
            if (!loop || length <= 0f) { Stop(); return; }
            time %= length;
            if (length - time < Epsilon) time = 0f;
        }
    }
}
