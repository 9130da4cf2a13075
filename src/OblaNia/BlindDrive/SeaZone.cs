/*
 * Plays sea ambience as a start clip, a loop begun after a delay and an end clip. At separate
 * delays it also switches the player's sound set and the audio mixer snapshot. Enter and Exit
 * schedule these steps on timelines kept in fields, so a later Enter or Crash can stop them.
 * Continue sets the loop, sound set and snapshot at once.
 */
namespace OblaNia.BlindDrive
{
using UnityEngine;


public class SeaZone : Zone {

	public float AmbientLoopDelay = 11.5f;
	public float AmbientTransitionOutDelay = 2f;
	public float AmbientLoopFadeOut;

	public PlayerSoundSet PlayerSounds;
	public TransitionSoundSet PlayerTransitionIn;
	public TransitionSoundSet PlayerTransitionOut;

	public float PlayerTransitionDelayIn = 7f;
	public float PlayerTransitionDelayOut = 7f;

	public UnityEngine.Audio.AudioMixerSnapshot MixerSnapshot;
	
	public float MixerSnapshotDelayIn;
	public float MixerSnapshotTransitionIn;
	
	public float MixerSnapshotDelayOut;
	public float MixerSnapshotTransitionOut;

	private AudioSource _sfxAmbIn;
	private AudioSource _sfxAmbOut;
	private AudioSource _sfxAmbLoop;
	private float _volumeLoop;

	void Awake() {

		// Needs children named sfxAmbIn, sfxAmbLoop and sfxAmbOut, each with an AudioSource.
		_sfxAmbIn = transform.Find("sfxAmbIn").GetComponent<AudioSource>();
		_sfxAmbLoop = transform.Find("sfxAmbLoop").GetComponent<AudioSource>();	
		_sfxAmbOut = transform.Find("sfxAmbOut").GetComponent<AudioSource>();
		// Authored loop volume, restored on every entry after a crash fade.
		_volumeLoop = _sfxAmbLoop.volume;
	}

	#region implemented abstract members of Zone

	private Timeline _enterTimeline;
	private Timeline _exitTimeline;

	public override float Enter ()
	{
		Game.current.DefaultMixerSnapshot.TransitionTo(0f);
		// Stopped so a pending exit step cannot stop the new loop or reset the sounds after re-entry.
		if (_exitTimeline != null) {
			_exitTimeline.Stop();
		}
		
		_sfxAmbIn.time = 0;
		_sfxAmbIn.Play();
		
		_sfxAmbLoop.volume = _volumeLoop;
		// PlayDelayed starts the loop AmbientLoopDelay seconds after the start clip (11.5 by
		// default), apart from the timeline below.
		_sfxAmbLoop.PlayDelayed(AmbientLoopDelay);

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
		
		return _sfxAmbIn.clip.length; 
	}

	public override float Continue()
	{
		_sfxAmbLoop.volume = _volumeLoop;
		_sfxAmbLoop.Play();
		// Uses the SwitchSoundset overload without PlayerTransitionIn, and the snapshot is set
		// with no blend, so Continue lands straight in the zone's state.
		Player.current.SwitchSoundset(PlayerSounds, false, false);
		MixerSnapshot.TransitionTo(0f);

		return 0f;
	}
	
	public override float Exit ()
	{
		_sfxAmbOut.time = 0;
		_sfxAmbOut.Play();

		// Stopping the loop, resetting the player sound set and moving to the default snapshot
		// each wait on their own delay inside this timeline, so an Enter or Crash before they fire
		// cancels them.
		_exitTimeline = this.Timeline(TimelineMode.Update)
			.Nest(tim => {
				tim.Hold(AmbientTransitionOutDelay)
				.Do(s => {
					_sfxAmbLoop.Stop();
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
		.Play();

		return _sfxAmbOut.clip.length; 
	}

	public override void Crash ()
	{
		_sfxAmbIn.Stop();
		_sfxAmbOut.Stop();

		// With AmbientLoopFadeOut at 0 or below the loop stops at once; otherwise it fades but
		// keeps playing at volume 0 until the next Enter or Continue restores it.
		if (AmbientLoopFadeOut > 0) {
			var loopvol = _sfxAmbLoop.volume;
			this.Timeline(TimelineMode.Update)
			.Tween(AmbientLoopFadeOut, s => {
				_sfxAmbLoop.volume = Mathf.Lerp(loopvol, 0, s.Time);
			})
			.Play();
		} else {
			_sfxAmbLoop.Stop();
		}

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
