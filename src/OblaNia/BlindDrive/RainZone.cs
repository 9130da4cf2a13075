/*
 * Plays zone rain as an intro clip, then a loop, then an outro that crossfades with the loop. One
 * child AudioSource carries the intro and then the loop, and another carries the outro. Enter and
 * Exit each run a timeline and stop the other's. Continue jumps straight to the loop, and Crash
 * stops everything.
 */
namespace OblaNia.BlindDrive
{
using UnityEngine;


public class RainZone : Zone {

	public AudioClip sfxRainIn;
	public AudioClip sfxRainLoop;
	public AudioClip sfxRainOut;

	public float CrossFadeOutTime = 0.5f;

	public AudioSourceStereo sfxCarSplash;

	public UnityEngine.Audio.AudioMixerSnapshot MixerSnapshot;
	public float MixerSnapshotTransitionIn = 7f;
	public float MixerSnapshotTransitionOut = 7f;

	private AudioSource _audioIn;
	private AudioSource _audioOut;

	private float _volumeIn;

	void Awake() {

		// Needs children named sfxRainIn and sfxRainOut, each with an AudioSource; otherwise Find
		// returns null and the GetComponent call throws.
		_audioIn = transform.Find("sfxRainIn").GetComponent<AudioSource>();
		_audioOut = transform.Find("sfxRainOut").GetComponent<AudioSource>();
		_audioOut.clip = sfxRainOut;

		// Remembered so Enter and Continue can restore the volume after an Exit fade has taken it
		// to 0, and so the outro fades up to the same level.
		_volumeIn = _audioIn.volume;
	}

	#region implemented abstract members of Zone

	private Timeline _enterTimeline;
	private Timeline _exitTimeline;

	public override float Enter ()
	{
		// The default snapshot is snapped to at once, so the zone snapshot blends in from it over
		// MixerSnapshotTransitionIn seconds.
		Game.current.DefaultMixerSnapshot.TransitionTo(0f);
		MixerSnapshot.TransitionTo(MixerSnapshotTransitionIn);
		// Stopped so a pending exit fade cannot take the new rain back to 0 after re-entry.
		if (_exitTimeline != null) {
			_exitTimeline.Stop();
		}

		_enterTimeline = this.Timeline(TimelineMode.Update)
			.Do(s => {
				_audioIn.volume = _volumeIn;
				_audioIn.clip = sfxRainIn;
				_audioIn.time = 0;
				_audioIn.loop = false;
				_audioIn.Play();
			})
			.Hold(sfxRainIn.length)
			.Do(s => {
				// Once the intro clip's length has passed, the same source switches to the looping
				// clip and plays it from its start.
				_audioIn.clip = sfxRainLoop;
				_audioIn.time = 0;
				_audioIn.loop = true;
				_audioIn.Play();
			})
			.Play();
		
		return sfxRainIn.length;
	}

	public override float Continue()
	{
		MixerSnapshot.TransitionTo(0f);

		_audioIn.volume = _volumeIn;
		_audioIn.clip = sfxRainLoop;
		_audioIn.time = 0;
		_audioIn.loop = true;
		_audioIn.Play();

		return 0f;
	}

	public override float Exit () {

		if (_enterTimeline != null) {
			_enterTimeline.Stop();
		}

		// Captured at the moment of Exit, so the fade starts from whatever level the rain source
		// has now.
		var vol = _audioIn.volume;

		_audioOut.clip = sfxRainOut;
		_audioOut.time = 0;
		_audioOut.volume = 0;
		_audioOut.Play();

		Game.current.DefaultMixerSnapshot.TransitionTo(MixerSnapshotTransitionOut);

		_exitTimeline = this.Timeline(TimelineMode.Update)
			.Tween(CrossFadeOutTime, s => {
				// Mathf.Lerp clamps s.Time to 0..1; with vol and _volumeIn both 0.6, s.Time 0.25
				// gives rain 0.45 and outro 0.15.
				_audioIn.volume = Mathf.Lerp(vol, 0, s.Time);
				_audioOut.volume = Mathf.Lerp(0f, _volumeIn, s.Time);
			})
			.Play();

		return sfxRainOut.length;
	}

	public override void Crash ()
	{
		_audioIn.Stop();
		_audioOut.Stop();

		if (_enterTimeline != null) {
			_enterTimeline.Stop();
		}

		if (_exitTimeline != null) {
			_exitTimeline.Stop();
		}
	}

	#endregion
}

}
