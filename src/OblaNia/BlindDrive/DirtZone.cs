/*
 * Plays a zone's ambient sound in three parts: an intro clip on entry with a loop started after a
 * delay, and an outro clip on exit. Timeline steps switch the player's sound set and the mixer
 * snapshot after their own delays. Enter and Exit return their clip length as the step's duration,
 * while Continue sets the zone state at once with no transitions. Both timelines are kept in
 * fields, so Crash and a later Enter can stop steps that have not run yet.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace OblaNia.BlindDrive
{
  public class DirtZone : Zone
  {
    public float AmbientLoopDelay = 11.5f;
    public float AmbientTransitionOutDelay = 2f;

    public PlayerSoundSet PlayerSounds;
    public TransitionSoundSet PlayerTransitionIn, PlayerTransitionOut;
    public float PlayerTransitionDelayIn = 7f;
    public float PlayerTransitionDelayOut = 7f;

    public AudioMixerSnapshot MixerSnapshot;
    public float MixerSnapshotDelayIn;
    public float MixerSnapshotTransitionIn;
    public float MixerSnapshotDelayOut;
    public float MixerSnapshotTransitionOut;

    AudioSource _sfxAmbIn, _sfxAmbOut, _sfxAmbLoop;
    Timeline _enterTimeline, _exitTimeline;

    void Awake()
    {
      // Each of the children sfxAmbIn, sfxAmbLoop and sfxAmbOut needs an AudioSource;
      // transform.Find returns null for a missing child, and GetComponent would then throw.
      _sfxAmbIn = transform.Find("sfxAmbIn").GetComponent<AudioSource>();
      _sfxAmbLoop = transform.Find("sfxAmbLoop").GetComponent<AudioSource>();
      _sfxAmbOut = transform.Find("sfxAmbOut").GetComponent<AudioSource>();
    }

    public override float Enter()
    {
      // Snaps to the default snapshot first, so the zone snapshot later fades in from the default
      // mix.
      Game.current.DefaultMixerSnapshot.TransitionTo(0f);
      // Stopped so a pending exit step cannot stop the new loop or reset the sounds after re-entry.
      if (_exitTimeline != null) { _exitTimeline.Stop(); }

      _sfxAmbIn.time = 0f;
      _sfxAmbIn.Play();
      // The loop starts AmbientLoopDelay seconds after the intro (11.5 s by default), whatever the
      // intro clip's length that Enter returns.
      _sfxAmbLoop.PlayDelayed(AmbientLoopDelay);

      // Each nested branch waits for its own hold: with the defaults the player sound set switches
      // after 7 s, and the snapshot fade begins after MixerSnapshotDelayIn.
      _enterTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
        .Nest(tim => {
          tim.Hold(PlayerTransitionDelayIn)
            .Do(s => Player.current.SwitchSoundset(PlayerSounds, PlayerTransitionIn, false));
        })
        .Nest(tim => {
          tim.Hold(MixerSnapshotDelayIn)
            .Do(s => MixerSnapshot.TransitionTo(MixerSnapshotTransitionIn));
        })
        .Play();

      // The entry duration is the intro clip's length, not the loop delay.
      return _sfxAmbIn.clip.length;
    }

    public override float Continue()
    {
      // Continue skips the intro. Passing false for withTransition means no transition set is
      // looked up, so the player's loops are swapped directly and the loop plays at once.
      MixerSnapshot.TransitionTo(0f);
      Player.current.SwitchSoundset(PlayerSounds, false, false);

      _sfxAmbLoop.Play();

      return 0f;
    }

    public override float Exit()
    {
      // Rewound so a replay starts the outro from its beginning.
      _sfxAmbOut.time = 0f;
      _sfxAmbOut.Play();
      // The loop keeps playing under the outro for AmbientTransitionOutDelay (2 s by default)
      // before it is stopped.
      _exitTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
        .Nest(tim => tim.Hold(AmbientTransitionOutDelay).Do(s => _sfxAmbLoop.Stop()))
        .Nest(tim => tim.Hold(PlayerTransitionDelayOut)
          .Do(s => Player.current.SwitchSoundsetToDefault(PlayerTransitionOut))
        )
        .Nest(tim => {
          tim.Hold(MixerSnapshotDelayOut)
            .Do(s => Game.current.DefaultMixerSnapshot.TransitionTo(MixerSnapshotTransitionOut));
        })
        .Play();

      return _sfxAmbOut.clip.length;
    }

    public override void Crash()
    {
      // Crash silences all three sources and drops pending steps, so no delayed sound set or
      // snapshot switch fires after the crash.
      _sfxAmbIn.Stop();
      _sfxAmbOut.Stop();
      _sfxAmbLoop.Stop();

      if (_enterTimeline != null) { _enterTimeline.Stop(); }
      if (_exitTimeline != null) { _exitTimeline.Stop(); }
    }
  }
}
