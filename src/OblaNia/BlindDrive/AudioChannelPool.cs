/*
 * Keeps a bounded, rotating set of AudioSources under a container transform, or L/R source pairs
 * when Stereo is set, and runs transitions on them. Clip transitions play a random transition clip
 * and crossfade it against a base channel and the previous transition. Curve transitions animate
 * pitch or an AudioMixer float. ChannelTransition and ChannelTransitionStereo dispatch on the
 * transition type, and EnsureStereo keeps mono and stereo calls on their own kind of pool. Running
 * fades are Timelines: one shared clip timeline plus one curve timeline per key, each replaced
 * when a new one starts on the same key and all stopped by StopAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace OblaNia.BlindDrive {

    public class AudioChannelPool : MonoBehaviour {

        /// <summary>
        /// Once the pool holds this many channels, each acquire reuses the oldest one and stops
        /// whatever it is playing.
        /// </summary>
        public int PoolSize = 10;

        public bool Stereo;

        public AudioMixer Mixer;

        private Transform _container;

        /// <summary>
        /// Mono channels are the children of this transform, counted and reused by child index; it
        /// falls back lazily to this object's own transform.
        /// </summary>
        public Transform Container {

            get {
                if( _container == null ) {
                    _container = transform;
                }
                return _container;
            }

        }

        /// <summary>
        /// Set on each acquire. When stopLastTrans is passed, the next clip transition fades and
        /// stops this channel if it is still playing, and a curve transition given no channel uses
        /// it instead.
        /// </summary>
        public AudioSource LastChannelUsed { get; private set; }

        public AudioSourceStereo LastChannelUsedStereo { get; private set; }

        public const Easing.EaseType CrossFadeDipCurve = Easing.EaseType.easeInSine;
        /// <summary>
        /// Called as (from, to, t) in the fades below: the sine ease-in dip fades sounds out, and
        /// the sine ease-out rise fades them in.
        /// </summary>
        private Easing.EasingFunction _crossFadeDip = Easing.GetEasingFunction(CrossFadeDipCurve);

        public const Easing.EaseType CrossFadeRiseCurve = Easing.EaseType.easeOutSine;
        private Easing.EasingFunction _crossFadeRise = Easing.GetEasingFunction(CrossFadeRiseCurve);

        /// <summary>
        /// Only one clip transition's fades run at a time; a new clip transition or StopAll stops
        /// the old one where it is, leaving volumes as last set.
        /// </summary>
        private Timeline _clipTimeline = null;
        /// <summary>
        /// At most one running tween per pitch target and per mixer parameter name; each entry
        /// removes itself when its tween ends.
        /// </summary>
        private Dictionary<CurveTransitionTarget, Timeline> _curveTimelines = new Dictionary<CurveTransitionTarget, Timeline>();
        private Dictionary<string, Timeline> _mixerTimelines = new Dictionary<string, Timeline>();

        /// <summary>
        /// Created in Awake only when Stereo is set, so Stereo must be chosen before then; ordered
        /// least recently acquired first.
        /// </summary>
        private List<AudioSourceStereo> _stereoPool;

        private void Awake() {
            if( Stereo ) {
                _stereoPool = new List<AudioSourceStereo>();
            }
        }

        /// <summary>
        /// Throws whenever the kind of call differs from the Stereo setting.
        /// </summary>
        private void EnsureStereo( bool stereo ) {
            if( stereo && !Stereo )
                throw new Exception("Can't call stereo function on a non-stereo pool");
            if( !stereo && Stereo )
                throw new Exception("Can't call non-stereo functions on a stereo pool");
        }

        /// <summary>
        /// Returns the transition length: the chosen clip's length for Clip, the longest curve
        /// Duration for Curve, and 0 for None.
        /// </summary>
        public float ChannelTransition( AudioTransition trans, AudioSource baseChannel = null, bool stopLastTrans = false, AudioMixerGroup baseMixerGroup = null, AudioClip forceClip = null ) {
            
            EnsureStereo(false);

            float duration = 0f;
            switch( trans.TransitionType ) {
                case AudioTransitionType.Clip:
                    // An explicit baseMixerGroup wins; otherwise the transition clip goes to the
                    // base channel's group, or to null when there is no base channel.
                    duration = ClipTransition( trans.ClipTransition, baseChannel, stopLastTrans, baseMixerGroup != null || baseChannel == null ? baseMixerGroup : baseChannel.outputAudioMixerGroup, forceClip );
                    break;
                case AudioTransitionType.Curve:
                    duration = CurveTransition( trans.CurveTransitions, baseChannel, stopLastTrans );
                    break;
            }

            return duration;
        }

        public float ChannelTransitionStereo( AudioTransition trans, AudioSourceStereo baseChannel = null, bool stopLastTrans = false, AudioMixerGroup baseMixerGroup = null, AudioClipStereo newBaseClip = null ) {
            
            EnsureStereo(true);

            float duration = 0f;
            switch( trans.TransitionType ) {
                case AudioTransitionType.Clip:
                    duration = ClipTransitionStereo( trans.ClipTransition, baseChannel, stopLastTrans, baseMixerGroup != null || baseChannel == null ? baseMixerGroup : baseChannel.L.outputAudioMixerGroup, newBaseClip );
                    break;
                case AudioTransitionType.Curve:
                    duration = CurveTransitionStereo( trans.CurveTransitions, baseChannel, stopLastTrans );
                    break;
            }

            return duration;
        }

        /// <summary>
        /// Without a base channel it falls back to the last acquired channel only when
        /// stopLastTrans is set; otherwise it warns and returns 0. The getter and setter handle
        /// only Pitch, since mixer parameters go through Mixer instead.
        /// </summary>
        private float CurveTransition( CurveTransitionData[] transitions, AudioSource baseChannel, bool stopLastTrans ) {

            if( baseChannel == null && stopLastTrans ) {
                baseChannel = LastChannelUsed;
            }

            if( baseChannel == null ) {
                Debug.LogWarning( "Curve transition can only play if a baseChannel is defined" );
                return 0f;
            }

            return CurveTransitionBase(
                baseChannel,
                transitions,
                target => {
                    switch( target ) {
                        case CurveTransitionTarget.Pitch:
                            return baseChannel.pitch;
                        default:
                            Debug.LogError( "Invalid CurveTransitionTarget" );
                            break;
                    }
                    return 0f;
                },
                ( target, value ) => {
                    switch( target ) {
                        case CurveTransitionTarget.Pitch:
                            baseChannel.pitch = value;
                            break;
                        default:
                            Debug.LogError( "Invalid CurveTransitionTarget" );
                            break;
                    }
                }
            );
        }

        /// <summary>
        /// Same as the mono version, except that a missing channel throws, and pitch is read from
        /// the left source and written to both.
        /// </summary>
        private float CurveTransitionStereo( CurveTransitionData[] transitions, AudioSourceStereo baseChannel, bool stopLastTrans ) {

            if( baseChannel == null && stopLastTrans ) {
                baseChannel = LastChannelUsedStereo;
            }

            if( baseChannel == null )
                throw new UnityException( "Curve transition can only play if a baseChannel is defined" );

            return CurveTransitionBase(
                baseChannel.L,
                transitions,
                target => {
                    switch( target ) {
                        case CurveTransitionTarget.Pitch:
                            return baseChannel.pitch;
                        default:
                            Debug.LogError( "Invalid CurveTransitionTarget" );
                            break;
                    }
                    return 0f;
                },
                ( target, value ) => {
                    switch( target ) {
                        case CurveTransitionTarget.Pitch:
                            baseChannel.pitch = value;
                            break;
                        default:
                            Debug.LogError( "Invalid CurveTransitionTarget" );
                            break;
                    }
                }
            );
        }

        /// <summary>
        /// Starts every transition at once, each on its own timeline, and returns the longest
        /// Duration: durations 0.5 and 2 give 2, and an empty array gives 0.
        /// </summary>
        private float CurveTransitionBase( AudioSource baseChannel, CurveTransitionData[] transitions, Func<CurveTransitionTarget, float> getter, Action<CurveTransitionTarget, float> setter ) {

            float duration = 0f;
            for( int i = 0; i < transitions.Length; ++i ) {

                var trans = transitions[i];

                duration = Mathf.Max( duration, trans.Duration );

                switch( trans.TransitionTarget ) {
                    case CurveTransitionTarget.MixerParam:
                        DoMixerParamTransition( trans );
                        break;
                    default:
                        DoOtherCurveTransition( getter, setter, trans );
                        break;
                }
            }

            return duration;
        }

        /// <summary>
        /// Interpolates from the start value to EndValue, scales the result by the chosen curve and
        /// clamps it to Range. Start 1, EndValue 2, t 0.5 and a curve value of 1 give 1.5, which
        /// the default 0..1 Range clamps to 1.
        /// </summary>
        private static float GetCurveValue( CurveTransitionData trans, int curveIndex, float t, float startVal ) {
            return Mathf.Clamp(
                Mathf.Lerp( startVal, trans.EndValue, t ) * trans.Curves[curveIndex].Evaluate( t ),
                trans.Range.x,
                trans.Range.y
            );
        }

        /// <summary>
        /// Stops any tween already running on this target, then reads the current value once as the
        /// start, so an interrupted tween hands over from wherever it stopped. One curve is picked
        /// at random for the whole run.
        /// </summary>
        private void DoOtherCurveTransition( Func<CurveTransitionTarget, float> getter, Action<CurveTransitionTarget, float> setter, CurveTransitionData trans ) {
            Timeline timeline;
            if( _curveTimelines.TryGetValue( trans.TransitionTarget, out timeline ) ) {
                timeline.Stop();
                _curveTimelines.Remove( trans.TransitionTarget );
            }
            int curveIndex = UnityEngine.Random.Range( 0, trans.Curves.Length );
            float startVal = getter( trans.TransitionTarget );
            timeline = this.Timeline()
                .Tween( trans.Duration, s => setter( trans.TransitionTarget, GetCurveValue( trans, curveIndex, s.Time, startVal ) ) )
                .Wait()
                .Do( s => _curveTimelines.Remove( trans.TransitionTarget ) )
                .Play();
            _curveTimelines.Add( trans.TransitionTarget, timeline );
        }

        /// <summary>
        /// If the mixer does not expose the parameter, GetFloat fails and nothing starts, although
        /// any earlier tween on that parameter has already been stopped.
        /// </summary>
        private void DoMixerParamTransition( CurveTransitionData trans ) {
            Timeline timeline;
            if( _mixerTimelines.TryGetValue( trans.ParamName, out timeline ) ) {
                timeline.Stop();
                _mixerTimelines.Remove( trans.ParamName );
            }
            float startVal;
            if( !Mixer.GetFloat( trans.ParamName, out startVal ) ) {
                return;
            }
            int curveIndex = UnityEngine.Random.Range( 0, trans.Curves.Length );
            timeline = this.Timeline()
                .Tween( trans.Duration, s => Mixer.SetFloat( trans.ParamName, GetCurveValue( trans, curveIndex, s.Time, startVal ) ) )
                .Wait()
                .Do( s => _mixerTimelines.Remove( trans.ParamName ) )
                .Play();
            _mixerTimelines.Add( trans.ParamName, timeline );
        }

        /// <summary>
        /// Plays one random transition clip on a fresh channel. When there is a base channel or a
        /// previous transition channel, an optional fade-in crossfades to the new clip, the old
        /// sounds stop, the base's next clip is queued to resume, and an optional fade-out hands
        /// back to the base.
        /// </summary>
        private float ClipTransition( ClipTransitionData trans, AudioSource baseChannel, bool stopLastTrans, AudioMixerGroup baseMixerGroup, AudioClip newBaseClip ) {

            if( trans.TransitionClips == null || trans.TransitionClips.Length < 1 )
                throw new UnityException( "Trying a loop transition without a clip" );

            // Stopping leaves the old fade's channels at whatever volume they had reached.
            if( _clipTimeline != null ) {
                _clipTimeline.Stop();
            }

            int index = UnityEngine.Random.Range( 0, trans.TransitionClips.Length );
            float duration = trans.TransitionClips[index].length;

            Timeline timeline = null;

            // Must be read before AcquireChannel, which overwrites LastChannelUsed with the new
            // channel.
            AudioSource lastTransChannel = stopLastTrans && LastChannelUsed != null && LastChannelUsed.isPlaying ? LastChannelUsed : null;
            AudioSource transChannel = AcquireChannel( trans.TransitionClips[index], baseMixerGroup );
            transChannel.volume = trans.TransitionVolume;
            if( baseChannel != null || lastTransChannel != null ) {
                // Stops the previous transition and the base, then restarts the base with
                // newBaseClip after the transition's middle section. A 10 s clip with InTime 2 and
                // OutTime 3 runs this at 2 s with a 5 s delay, so the base resumes at 7 s, just as
                // the fade-out starts.
                Action loopSwitchFunc = () => {
                    if( lastTransChannel != null )
                        lastTransChannel.Stop();
                    if( baseChannel != null ) {
                        baseChannel.Stop();
                        ChangeChannelClip( baseChannel, newBaseClip, duration - trans.InTime - trans.OutTime );
                    }
                };
                // Starting volumes are captured now, so the dips fade from them rather than from a
                // value that is already changing.
                float baseVolume = baseChannel != null ? baseChannel.volume : 0f;
                float lastTransVolume = lastTransChannel != null ? lastTransChannel.volume : 0f;
                if( trans.InTime > 0f ) {
                    // FadeType None fades both sides, FadeBase fades only the outgoing sounds, and
                    // FadeTransition fades only the incoming clip.
                    bool fadeBase = trans.InFade == FadeType.None || trans.InFade == FadeType.FadeBase;
                    bool fadeTrans = trans.InFade == FadeType.None || trans.InFade == FadeType.FadeTransition;
                    timeline = this.Timeline()
                        .Tween( trans.InTime, s => {
                            if( fadeBase ) {
                                if( lastTransChannel != null )
                                    lastTransChannel.volume = _crossFadeDip( lastTransVolume, 0, s.Time );
                                if( baseChannel != null )
                                    baseChannel.volume = _crossFadeDip( baseVolume, 0, s.Time );
                            }
                            if( fadeTrans ) {
                                transChannel.volume = _crossFadeRise( 0, trans.TransitionVolume, s.Time );
                            }
                        } )
                        .Wait();
                    if( loopSwitchFunc != null ) {
                        timeline.Do( s => loopSwitchFunc() );
                    }
                } else if( loopSwitchFunc != null ) {
                    // With no fade-in the switch happens at once, so the base's delay becomes the
                    // duration minus OutTime.
                    loopSwitchFunc();
                }
                if( trans.OutTime > 0f ) {
                    bool fadeBase = trans.OutFade == FadeType.None || trans.OutFade == FadeType.FadeBase;
                    bool fadeTrans = trans.OutFade == FadeType.None || trans.OutFade == FadeType.FadeTransition;
                    if( timeline == null ) {
                        timeline = this.Timeline();
                    }
                    // Waits out the middle section. Without a fade-in the timeline is new, so this
                    // hold starts at zero and still ends at the duration minus OutTime.
                    timeline.Hold( duration - trans.InTime - trans.OutTime );
                    timeline.Tween( trans.OutTime, s => {
                        // The base rises from 0 no matter what volume the dip or ChangeChannelClip
                        // left it at.
                        if( fadeBase && baseChannel != null ) {
                            baseChannel.volume = _crossFadeRise( 0, trans.OutBaseVolume, s.Time );
                        }
                        if( fadeTrans ) {
                            transChannel.volume = _crossFadeDip( trans.TransitionVolume, 0, s.Time );
                        }
                    } );
                }
            }
            // With no base and no previous channel, the clip just plays at TransitionVolume, with
            // no timeline and no fades.
            transChannel.Play();

            // Assigned even when null, which drops the reference to the timeline stopped above.
            _clipTimeline = timeline;

            if( timeline != null ) {
                timeline.Play();
            }

            return duration;
        }

        /// <summary>
        /// Stereo twin of ClipTransition, with the same phases and timing, using the stereo pool
        /// and LastChannelUsedStereo; the base's volume is not reset when its clip changes.
        /// </summary>
        private float ClipTransitionStereo( ClipTransitionData trans, AudioSourceStereo baseChannel, bool stopLastTrans, AudioMixerGroup baseMixerGroup, AudioClipStereo newBaseClip ) {

            if( trans.TransitionClipsStereo == null || trans.TransitionClipsStereo.Length < 1 )
                throw new UnityException( "Trying a stereo loop transition without a clip" );

            if( _clipTimeline != null ) {
                _clipTimeline.Stop();
            }

            int index = UnityEngine.Random.Range( 0, trans.TransitionClipsStereo.Length );
            float duration = trans.TransitionClipsStereo[index].length;

            Timeline timeline = null;

            AudioSourceStereo lastTransChannel = stopLastTrans && LastChannelUsedStereo != null && LastChannelUsedStereo.isPlaying ? LastChannelUsedStereo : null;
            AudioSourceStereo transChannel = AcquireChannelStereo( trans.TransitionClipsStereo[index], baseMixerGroup );
            transChannel.volume = trans.TransitionVolume;
            if( baseChannel != null || lastTransChannel != null ) {
                Action loopSwitchFunc = () => {
                    if( lastTransChannel != null )
                        lastTransChannel.Stop();
                    if( baseChannel != null ) {
                        baseChannel.Stop();
                        ChangeChannelClipStereo( baseChannel, newBaseClip, duration - trans.InTime - trans.OutTime );
                    }
                };
                float baseVolume = baseChannel != null ? baseChannel.volume : 0f;
                float lastTransVolume = lastTransChannel != null ? lastTransChannel.volume : 0f;
                if( trans.InTime > 0f ) {
                    bool fadeBase = trans.InFade == FadeType.None || trans.InFade == FadeType.FadeBase;
                    bool fadeTrans = trans.InFade == FadeType.None || trans.InFade == FadeType.FadeTransition;
                    timeline = this.Timeline()
                        .Tween( trans.InTime, s => {
                            if( fadeBase ) {
                                if( lastTransChannel != null )
                                    lastTransChannel.volume = _crossFadeDip( lastTransVolume, 0, s.Time );
                                if( baseChannel != null )
                                    baseChannel.volume = _crossFadeDip( baseVolume, 0, s.Time );
                            }
                            if( fadeTrans ) {
                                transChannel.volume = _crossFadeRise( 0, trans.TransitionVolume, s.Time );
                            }
                        } )
                        .Wait();
                    if( loopSwitchFunc != null ) {
                        timeline.Do( s => loopSwitchFunc() );
                    }
                } else if( loopSwitchFunc != null ) {
                    loopSwitchFunc();
                }
                if( trans.OutTime > 0f ) {
                    bool fadeBase = trans.OutFade == FadeType.None || trans.OutFade == FadeType.FadeBase;
                    bool fadeTrans = trans.OutFade == FadeType.None || trans.OutFade == FadeType.FadeTransition;
                    if( timeline == null ) {
                        timeline = this.Timeline();
                    }
                    timeline.Hold( duration - trans.InTime - trans.OutTime );
                    timeline.Tween( trans.OutTime, s => {
                        if( fadeBase && baseChannel != null ) {
                            baseChannel.volume = _crossFadeRise( 0, trans.OutBaseVolume, s.Time );
                        }
                        if( fadeTrans ) {
                            transChannel.volume = _crossFadeDip( trans.TransitionVolume, 0, s.Time );
                        }
                    } );
                }
            }
            transChannel.Play();

            _clipTimeline = timeline;

            if( timeline != null ) {
                timeline.Play();
            }

            return duration;
        }

        /// <summary>
        /// A different clip is swapped in, rewound and set to full volume. Any positive delay
        /// schedules playback, even for the same clip. With no delay only a new, non-null clip
        /// starts, so an unchanged clip keeps playing as it was.
        /// </summary>
        public static void ChangeChannelClip( AudioSource channel, AudioClip newClip, float delay = 0f ) {
            bool isNewClip = newClip != channel.clip;
            if( isNewClip ) {
                channel.clip = newClip;
                channel.time = 0f;
                channel.volume = 1f;
            }
            if( delay > 0f ) {
                channel.PlayDelayed( delay );
            } else if( isNewClip && newClip != null ) {
                channel.Play();
            }
        }

        /// <summary>
        /// Same rules as ChangeChannelClip, except that volume is left unchanged.
        /// </summary>
        public static void ChangeChannelClipStereo( AudioSourceStereo channel, AudioClipStereo newClip, float delay = 0f ) {
            bool isNewClip = newClip != channel.clip;
            if( isNewClip ) {
                channel.clip = newClip;
                channel.time = 0f;
            }
            if( delay > 0f ) {
                channel.PlayDelayed( delay );
            } else if( isNewClip && newClip != null ) {
                channel.Play();
            }
        }

        /// <summary>
        /// Below PoolSize a new child with an AudioSource is made. After that, the first child,
        /// which is the oldest, is reused and moved to the end, so children stay in acquire order.
        /// With PoolSize 10, the 11th call takes the first channel made and the 12th takes the
        /// second. Every setting is reset, so nothing carries over from earlier use.
        /// </summary>
        public AudioSource AcquireChannel(AudioClip clip, AudioMixerGroup mixerGroup) {
			
			EnsureStereo( false );

            string name = "channel for " + clip.name;
            AudioSource channel;
            if (Container.childCount < PoolSize) {
                channel = new GameObject(name, typeof(AudioSource)).GetComponent<AudioSource>();
                channel.transform.SetParent(Container);
            } else {
                channel = Container.GetChild(0).GetComponent<AudioSource>();
                channel.transform.SetAsLastSibling();
                channel.name = name;
            }
            channel.Stop();
            channel.playOnAwake = false;
            channel.volume = 1f;
            channel.pitch = 1f;
            channel.outputAudioMixerGroup = mixerGroup;
            channel.clip = clip;
            channel.time = 0f;

            LastChannelUsed = channel;

            return channel;
        }

        /// <summary>
        /// Either builds a named container with L and R children and wraps it, or takes the head of
        /// the list and moves it to the tail, the same oldest-first rotation as the mono pool.
        /// Playback settings and pan are reset, but a reused pair keeps its isLeftHanded setting,
        /// which decides which clip side each source receives.
        /// </summary>
        public AudioSourceStereo AcquireChannelStereo( AudioClipStereo clip, AudioMixerGroup mixerGroup ) {
            EnsureStereo( true );

            string name = "stereo channel for " + clip.L.name;
            AudioSourceStereo channel;
            if( _stereoPool.Count < PoolSize ) {
                var container = new GameObject( name ).transform;
                container.SetParent( Container );
                var left = new GameObject( "L", typeof( AudioSource ) );
                var right = new GameObject( "R", typeof( AudioSource ) );
                left.transform.SetParent( container );
                right.transform.SetParent( container );
                channel = new AudioSourceStereo( container );
                _stereoPool.Add( channel );
            } else {
                channel = _stereoPool[0];
                _stereoPool.RemoveAt( 0 );
                _stereoPool.Add( channel );
                channel.L.transform.parent.name = name;
            }
            channel.Stop();
            channel.L.playOnAwake = false;
            channel.R.playOnAwake = false;
            channel.volume = 1f;
            channel.pitch = 1f;
            channel.L.outputAudioMixerGroup = mixerGroup;
            channel.R.outputAudioMixerGroup = mixerGroup;
            channel.clip = clip;
            channel.time = 0f;
            channel.Pan( Side.Center );

            LastChannelUsedStereo = channel;

            return channel;
        }

        /// <summary>
        /// Stops and forgets every tween, then stops every channel; the channels stay in the pool
        /// for reuse. The null check covers a stereo pool whose Awake has not run.
        /// </summary>
        public void StopAll() {
            foreach( var timeline in _mixerTimelines.Values ) {
                timeline.Stop();
            }
            foreach( var timeline in _curveTimelines.Values ) {
                timeline.Stop();
            }
            _mixerTimelines.Clear();
            _curveTimelines.Clear();
            if( _clipTimeline != null ) {
                _clipTimeline.Stop();
                _clipTimeline = null;
            }
            if( Stereo ) {
                if( _stereoPool != null ) {
                    for( int i = 0; i < _stereoPool.Count; ++i ) {
                        _stereoPool[i].Stop();
                    }
                }
            } else {
                for( int i = 0; i < Container.childCount; ++i ) {
                    Container.GetChild(i).GetComponent<AudioSource>().Stop();
                }
            }
        }
    }
}
