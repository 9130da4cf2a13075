/*
 * Plays tunnel entry and exit clips on one AudioSource and a tunnel ambience on a child source.
 * After short delays it blends the audio mixer to the tunnel snapshot and back. Crash stops both
 * sources and both timelines.
 */
namespace OblaNia.BlindDrive
{
using UnityEngine;

public class TunnelZone : Zone {

	public AudioClip sfxTunnelIn;
	public AudioClip sfxTunnelOut;

	public float MixerTransitionInDelay = 0.15f;
	public float MixerTransitionInTime = 0.1f;
	public float MixerTransitionOutDelay = 0.15f;
	public float MixerTransitionOutTime = 0.1f;

	public float AmbienceInDelay = 0.5f;
	public float AmbienceOutDelay = 0.5f;

	public UnityEngine.Audio.AudioMixerSnapshot MixerSnapshot;

	private AudioSource _audio;
	private AudioSource _audioAmb;

	void Awake() {

		_audio = GetComponent<AudioSource>();
		// The ambience source is the first child, so the object needs at least one child with an
		// AudioSource.
		_audioAmb = transform.GetChild(0).GetComponent<AudioSource>();
	}



	#region implemented abstract members of Zone

	private Timeline _enterTimeline;
	private Timeline _exitTimeline;

	public override float Enter ()
	{
		Game.current.DefaultMixerSnapshot.TransitionTo(0f);
		if (_exitTimeline != null) {
			_exitTimeline.Stop();
		}

		_enterTimeline = this.Timeline(TimelineMode.Update)
			.Do(s => {
				_audio.clip = sfxTunnelIn;
				_audio.time = 0;
				_audio.Play();

				_audioAmb.time = 0;
				_audioAmb.PlayDelayed(AmbienceInDelay);
			})
			.Hold(MixerTransitionInDelay)
			.Do(s => {
				// With the defaults the blend starts 0.15 s after entry and ends at 0.25 s, while
				// the ambience starts at 0.5 s through PlayDelayed.
				MixerSnapshot.TransitionTo(MixerTransitionInTime);
			})
		.Play();

		return sfxTunnelIn.length;
	}

	public override float Continue()
	{
		_audioAmb.time = 0;
		_audioAmb.Play();
		
		MixerSnapshot.TransitionTo(0f);
		
		return 0f;
	}
	
	public override float Exit () {
		
		_exitTimeline = this.Timeline(TimelineMode.Update)
			.Nest(tim => {
				tim.Do(s => {
					// This is the same source as the entry clip, so the exit clip cuts off any
					// entry clip still playing.
					_audio.clip = sfxTunnelOut;
					_audio.time = 0;
					_audio.Play();
				})
				.Hold(MixerTransitionOutDelay)
				.Do(s => {
					Game.current.DefaultMixerSnapshot.TransitionTo(MixerTransitionOutTime);
				});
			})
			.Nest(tim => {
				tim.Hold(AmbienceOutDelay)
				.Do(s => {
					_audioAmb.Stop();
				});
			})
		.Play();
		
		return sfxTunnelOut.length;
	}
	
	public override void Crash ()
	{
		_audio.Stop();
		_audioAmb.Stop();
		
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
