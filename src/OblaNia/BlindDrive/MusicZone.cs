/*
 * Plays one randomly chosen music clip per entry on the zone's own AudioSource, and an end sound
 * on a child source when leaving. Enter switches to the zone snapshot and schedules a return to
 * the default snapshot when the clip ends. Exit fades the track's volume to zero over FadeOutTime
 * and then stops it. Continue behaves like a new entry.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace OblaNia.BlindDrive
{
  public class MusicZone : Zone
  {
    public float IntroTime = 3f;
    public float FadeOutTime = 0.5f;

    public AudioMixerSnapshot MixerSnapshot;
    public float MixerSnapshotTransitionIn;

    public AudioClip[] sfxMusic;

    AudioSource _audio, _audioEnd;
    float _volumeIn;
    Timeline _enterTimeline, _exitTimeline;

    void Awake()
    {
      _audio = GetComponent<AudioSource>();
      // The end sound comes from the first child's AudioSource.
      _audioEnd = transform.GetChild(0).GetComponent<AudioSource>();
      // The inspector volume is read once, so each Enter can restore it after an Exit fade has
      // left it at zero.
      _volumeIn = _audio.volume;
    }

    public override float Enter()
    {
      // Stopped so a pending step of an earlier entry or exit cannot fade, stop or reset the new
      // track.
      if (_enterTimeline != null) { _enterTimeline.Stop(); }
      if (_exitTimeline != null) { _exitTimeline.Stop(); }

      Game.current.DefaultMixerSnapshot.TransitionTo(0f);
      MixerSnapshot.TransitionTo(MixerSnapshotTransitionIn);

      _audio.volume = _volumeIn;
      // sfxMusic needs at least one clip. The integer Random.Range excludes its upper bound, so
      // with three clips index 0, 1 or 2 can be picked.
      _audio.clip = sfxMusic[Random.Range(0, sfxMusic.Length)];
      _audio.time = 0f;
      // Looping is turned off, so the track plays once, matching the timeline below, which waits
      // exactly one clip length.
      _audio.loop = false;
      _audio.Play();

      // When the clip ends, the mix fades back to the default snapshot over FadeOutTime, even
      // while the zone is still active.
      _enterTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
        .Hold(_audio.clip.length)
        .Do(s => { Game.current.DefaultMixerSnapshot.TransitionTo(FadeOutTime); })
        .Play();

      // The returned duration is the fixed IntroTime, not the clip length.
      return IntroTime;
    }

    public override float Continue()
    {
      // Continuing picks a new random clip and restarts it, exactly as entering does.
      return Enter();
    }

    public override float Exit()
    {
      // Stopped so the end-of-clip snapshot switch cannot fire during or after the exit.
      if (_enterTimeline != null) { _enterTimeline.Stop(); }

      Game.current.DefaultMixerSnapshot.TransitionTo(FadeOutTime);

      _audioEnd.time = 0f;
      _audioEnd.Play();

      // The volume is read before the fade, so the Lerp runs from that level to zero; a start
      // volume of 0.8 at s.Time 0.5 gives 0.4.
      float vol = _audio.volume;
      _exitTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
        .Tween(FadeOutTime, s => { _audio.volume = Mathf.Lerp(vol, 0f, s.Time); })
        .Wait()
        .Do(s => _audio.Stop())
        .Play();

      return FadeOutTime;
    }

    public override void Crash()
    {
      // Crash snaps the mix back to the default snapshot and stops both sources at once.
      Game.current.DefaultMixerSnapshot.TransitionTo(0f);
      _audio.Stop();
      _audioEnd.Stop();

      if (_enterTimeline != null) { _enterTimeline.Stop(); }
      if (_exitTimeline != null) { _exitTimeline.Stop(); }
    }
  }
}
