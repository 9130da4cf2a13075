/*
 * Plays a window-up sound and fades the mixer into `MixerSnapshot` when entered, then plays a
 * window-down sound and fades back to the game's default snapshot on exit. `Enter` and `Exit`
 * return their clip's length, `Continue` returns zero, and `Crash` stops the sound and restores
 * the default mix at once.
 */
using OblaNia.BlindDrive;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
    public class WindowZone : Zone
    {
        public AudioMixerSnapshot MixerSnapshot;
        public AudioClip sfxWindowUp;
        public AudioClip sfxWindowDown;
        public float MixerTransitionUp = 3.3f;
        public float MixerTransitionDown = 2.24f;
        public float WindowState { get; private set; }

        private AudioSource _audio;

        private void Awake()
        {
            // Expects an `AudioSource` on the same GameObject.
            _audio = GetComponent<AudioSource>();
        }

        public override float Enter()
        {
            // Snaps to the default mix first, so the fade below always starts from the same state.
            Game.current.DefaultMixerSnapshot.TransitionTo(0f);
            _audio.time = 0;
            _audio.clip = sfxWindowUp;
            _audio.Play();
            MixerSnapshot.TransitionTo(MixerTransitionUp);
            return sfxWindowUp.length;
        }

        public override float Continue()
        {
            // Zero-time transition jumps straight to the window-up mix, skipping any fade.
            MixerSnapshot.TransitionTo(0f);
            return 0f;
        }

        public override float Exit()
        {
            _audio.clip = sfxWindowDown;
            _audio.time = 0;
            _audio.Play();
            Game.current.DefaultMixerSnapshot.TransitionTo(MixerTransitionDown);
            return sfxWindowDown.length;
        }

        public override void Crash()
        {
            _audio.Stop();
            Game.current.DefaultMixerSnapshot.TransitionTo(0f);
        }
    }
}
