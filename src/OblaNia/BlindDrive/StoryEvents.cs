/*
 * Story script macros queue timed StoryEvent objects on the StoryManager's StoryEvents queue
 * instead of acting at once. Each event stores Delay and ShouldWait for whatever dequeues it. When
 * the event is played, Execute does the work and returns a duration in seconds. Play adds that
 * duration to the current time to set EndTime.
 */
using UnityEngine;
using UnityEngine.UI;
using Cradle;

namespace OblaNia.BlindDrive
{			
			public class StoryEvent
			{
				public bool ShouldWait;
				public float Delay;
				public float EndTime;

				public void Play()
				{
					// EndTime is the current time plus Execute's duration; at Time.time 10 with a
					// 3.5 s clip, EndTime is 13.5.
					EndTime = Time.time + Execute();
				}

				public virtual void Stop()
				{
					
				}

				/// <summary>
				/// The base event takes no time, so its EndTime equals the time Play was called.
				/// </summary>
				protected virtual float Execute()
				{
					return 0;
				}
			}
			
			public class DialogEvent : StoryEvent
			{
				public string ClipName;
		
				AudioSource _dialogChannel;
		
				protected override float Execute()
				{
					// A null ClipName skips loading; otherwise the clip is loaded from the
					// "sounds/dialog/" path under a Resources folder.
					AudioClip clip = ClipName == null? null : Resources.Load<AudioClip>("sounds/dialog/" + ClipName);
					
					if(clip == null)
					{
						Debug.LogErrorFormat("Dialog line '{0}' not found", ClipName);
						// Returning 0 makes the failed line end at once.
						return 0;
					}
					
					_dialogChannel = Game.current.StoryManager.DialogChannelPool.AcquireChannel(clip, Game.current.StoryManager.DialogMixerGroup);
					_dialogChannel.Play();
					return clip.length;
				}
				
				public override void Stop()
				{
					// Stops the channel acquired by the latest Execute on this event.
					_dialogChannel.Stop();
				}
			}
			
			public class ZoneEnterEvent : StoryEvent
			{
				public string Zone;
				
				protected override float Execute()
				{
					return Game.current.ZoneEnter(Zone);
				}
			}
			
			public class ZoneContinueEvent : StoryEvent
			{
				public string Zone;
				
				protected override float Execute()
				{
					return Game.current.ZoneContinue(Zone);
				}
			}
			
			public class ZoneExitEvent : StoryEvent
			{
			
				protected override float Execute()
				{
					return Game.current.ZoneExit();
				}
			}
			
			public class WaitEvent : StoryEvent
			{
				/// <summary>
				/// Execute returns this value as the event's duration in seconds.
				/// </summary>
				public float Time;
				
				protected override float Execute()
				{
					return Time;
				}
			}
			
			public class SoundSetEvent : StoryEvent
			{
				public string SoundSet;
				
				protected override float Execute()
				{
					// Returning 0 makes the soundset switch count as instant.
					Player.current.SwitchSoundset(SoundSet, true, true);
					return 0;
				}
			}

			public class StoryMacros : RuntimeMacros
			{
				private StoryManager _manager;

				public StoryManager StoryManager
				{
					get {
						// Looks up the StoryManager on the Story object once, then reuses the
						// cached reference.
						if(_manager == null)
						{
							_manager = Story.GetComponent<StoryManager>();
						}
						return _manager;
					}
				}


				[RuntimeMacro]
				public void Dialog(string clipName, double delay=0, bool wait=true)
				{
					// Macro arguments arrive as double and are narrowed to float.
					StoryManager.StoryEvents.Enqueue(new DialogEvent() { ClipName=clipName, Delay=(float)delay, ShouldWait=wait});
				}

				[RuntimeMacro]
				public void Wait(double time=0)
				{
					// Wait always sets ShouldWait to true and leaves Delay at 0.
					StoryManager.StoryEvents.Enqueue(new WaitEvent() { Time=(float)time, ShouldWait=true});
				}

				[RuntimeMacro]
				public void ZoneEnter(string zone, double delay=0, bool wait=true)
				{
					StoryManager.StoryEvents.Enqueue(new ZoneEnterEvent() { Zone=zone, Delay=(float)delay, ShouldWait=wait});
				}

				[RuntimeMacro]
				public void ZoneContinue(string zone, double delay=0, bool wait=true)
				{
					StoryManager.StoryEvents.Enqueue(new ZoneContinueEvent() { Zone=zone, Delay=(float)delay, ShouldWait=wait});
				}

				[RuntimeMacro]
				public void ZoneExit(double delay=0, bool wait=true)
				{
					StoryManager.StoryEvents.Enqueue(new ZoneExitEvent() { Delay=(float)delay, ShouldWait=wait});
				}

				[RuntimeMacro]
				public void SoundSet(string name, double delay=0, bool wait=true)
				{
					StoryManager.StoryEvents.Enqueue(new SoundSetEvent() { SoundSet=name, Delay=(float)delay, ShouldWait=wait});
				}
			}
}
