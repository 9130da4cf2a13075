/*
 * Plays a town ambience and, after set delays, switches the player's sound set and the audio mixer
 * snapshot. Exit fades the ambience out and restores the default sound set and snapshot. It then
 * calls Crash to stop the source and both timelines.
 */
namespace OblaNia.BlindDrive
{
using UnityEngine;


public class TownZone : Zone {

	public float AmbientFadeOut;
	public float PlayerTransitionDelayIn = 7f;
	public float PlayerTransitionDelayOut = 7f;
	public PlayerSoundSet PlayerSounds;
	public TransitionSoundSet PlayerTransitionIn;
	public TransitionSoundSet PlayerTransitionOut;

	public UnityEngine.Audio.AudioMixerSnapshot MixerSnapshot;
	
	public float MixerSnapshotDelayIn;
	public float MixerSnapshotTransitionIn;
	
	public float MixerSnapshotDelayOut;
	public float MixerSnapshotTransitionOut;

	
	private AudioSource _sfxAmbient;	
	private float _volumeIn;

	void Awake() {
		
		// Needs a child named sfxAmbient with an AudioSource; its authored volume is kept in
		// _volumeIn for Enter and Continue to restore after an exit fade.
		_sfxAmbient = transform.Find("sfxAmbient").GetComponent<AudioSource>();
		_volumeIn = _sfxAmbient.volume;
	}
	
	#region implemented abstract members of Zone

	private Timeline _enterTimeline;
	private Timeline _exitTimeline;

	public override float Enter ()
	{
		Game.current.DefaultMixerSnapshot.TransitionTo(0f);
		// Stopped so the pending end of an exit cannot stop the new ambience after re-entry.
		if (_exitTimeline != null) {
			_exitTimeline.Stop();
		}
		
		_sfxAmbient.volume = _volumeIn;
		_sfxAmbient.time = 0;
		_sfxAmbient.Play();

		_enterTimeline = this.Timeline(TimelineMode.Update)
			.Nest(tim => {
				tim.Hold(PlayerTransitionDelayIn)
				.Do(s => {
					Player.current.SwitchSoundset(PlayerSounds, PlayerTransitionIn, false);
				});
			})
			.Nest(tim => {
				tim.Hold(MixerSnapshotDelayIn)
				.Do(s => {
					MixerSnapshot.TransitionTo(MixerSnapshotTransitionIn);
				});
			})
			.Play();
		
		// A fixed 5 seconds, whatever the clips or delays.
		return 5f; 
	}

	public override float Continue ()
	{
		_sfxAmbient.volume = _volumeIn;
		_sfxAmbient.time = 0;
		_sfxAmbient.Play();
		
		MixerSnapshot.TransitionTo(0f);
		Player.current.SwitchSoundset(PlayerSounds, false, false);

		return 0f; 
	}
	
	public override float Exit ()
	{
		// The fade starts from the volume at Exit time; vol 0.5 at s.Time 0.5 gives 0.25, and
		// Mathf.Lerp clamps s.Time to 0..1.
		var vol = _sfxAmbient.volume;

		_exitTimeline = this.Timeline(TimelineMode.Update)
			.Nest(tim => {
				tim.Tween(AmbientFadeOut, s => {
					_sfxAmbient.volume = Mathf.Lerp(vol, 0, s.Time);
				})
				.Wait()
				.Do(s => {
					_sfxAmbient.Stop();
				});
			})
			.Nest(tim => {
				tim.Hold(PlayerTransitionDelayOut)
				.Do(s => {
					Player.current.SwitchSoundsetToDefault(PlayerTransitionOut);
				});
			})
			.Nest(tim => {
				tim.Hold(MixerSnapshotDelayOut)
				.Do(s => {
					Game.current.DefaultMixerSnapshot.TransitionTo(MixerSnapshotTransitionOut);
				});
			})
			.Wait()
			.Do(s => {
				// After the Wait, Crash stops the ambience again and stops this exit timeline from
				// within its own final step.
				Crash();
			})
			.Play();
		
		// Returns only the fade length, though the sound set and snapshot steps can fire later.
		return AmbientFadeOut; 
	}

	public override void Crash ()
	{
		_sfxAmbient.Stop();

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
