/*
 * Fades the mixer to a zone snapshot on entry and back to the default on exit. Each step returns
 * its fade time as its duration.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace OblaNia.BlindDrive
{
  public class GenericMixerZone : Zone
  {
    public AudioMixerSnapshot MixerSnapshot;
    public float MixerTransitionInTime = 0.1f;
    public float MixerTransitionOutTime = 0.1f;

    public override float Enter()
    {
      // The snapshot is reset to the default at once, so the zone fade starts from the default
      // mix.
      Game.current.DefaultMixerSnapshot.TransitionTo(0f);
      MixerSnapshot.TransitionTo(MixerTransitionInTime);

      return MixerTransitionInTime;
    }

    public override float Continue()
    {
      MixerSnapshot.TransitionTo(0f);

      return 0f;
    }

    public override float Exit()
    {
      Game.current.DefaultMixerSnapshot.TransitionTo(MixerTransitionOutTime);

      return MixerTransitionOutTime;
    }

    public override void Crash()
    {
    }
  }
}
