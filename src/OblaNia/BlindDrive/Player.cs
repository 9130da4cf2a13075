/*
 * Moves the player car sideways on the road from steering input, and manages its layered audio:
 * engine, drive ambience and damage loops, pooled transition sounds for the steering wheel and
 * tires, a shoulder loop, and crash sounds. Each frame, Update checks the game state. On a hit or
 * a steer press or release it plays the active transition set, then it moves RoadPosition toward a
 * target given by the active steer behavior. A current and a default PlayerSoundSet are kept, and
 * most lookups take the current set's field and fall back to the default's. SwitchSoundset picks a
 * transition by sound set names, and DoTransition swaps the loops and can tween Speed.
 */
using Cradle;
using UnityEngine;
using UnityEngine.Audio;
using System.Linq;
using System;

namespace OblaNia.BlindDrive
{
  public class Player : MonoBehaviour
  {
    #region Singleton
    /// <summary>
    /// Set in Awake, so the Player that woke last becomes the instance that zones reach through
    /// Player.current.
    /// </summary>
    public static Player current { get; private set; }
    #endregion

    public float Speed;

    public float SteerForce;
    public float SteerDrag;
    public float SteerAcceleration;

    /// <summary>
    /// The first entry whose ControllerType matches the active controller is used; if none matches,
    /// the Default thresholds apply with a Max of 1.
    /// </summary>
    public SteerThreshold[] SteerThresholds;
    public float DefaultSteerThresholdIn;
    public float DefaultSteerThresholdOut;

    public AudioMixerGroup SteeringWheelMixerGroup;
    public AudioMixerGroup TiresMixerGroup;

    /// <summary>
    /// Seconds before the closest car's approach ends, during which the side-skid volume rises from
    /// min to max.
    /// </summary>
    public float SkidApproachLimit = 1f;
    public float SkidSideVolumeMin;
    public float SkidSideVolumeMax;

    /// <summary>
    /// Seconds of holding a steer, after which the back-skid volume has fallen to
    /// SkidBackVolumeMin.
    /// </summary>
    public float SkidBackHoldLimit = 3f;
    public float SkidBackVolumeMin;
    public float SkidBackVolumeMax;

    public PlayerSoundSet[] DefaultSoundSets;
    public TransitionSoundSet[] Transitions;

    public float ShoulderFadeInDelay = 2f;
    public float ShoulderFadeInTime = 0.2f;
    public float ShoulderFadeOutTime = 0.2f;

    /// <summary>
    /// Time.time of the last SteerSide assignment, stamped by the SteerSide setter.
    /// </summary>
    public float SteerTime { get; private set; }
    /// <summary>
    /// Sideways offset that moves toward RoadTarget each frame; negative values are left of center
    /// and positive values right.
    /// </summary>
    public float RoadPosition { get; private set; }
    public float RoadTarget { get; private set; }

    bool _steering;
    Side _steerSide;
    /// <summary>
    /// Raised with the new side first and the previous side second.
    /// </summary>
    public event System.Action<Side, Side> OnSteer;

    PlayerSoundSet _soundSet;
    public PlayerSoundSet DefaultSoundSet { get; private set; }
    public PlayerSoundSet CurrentSoundSet { get; private set; }

    AudioSource sfxDriveAmbLoop, sfxEngineLoop, sfxDamageLoop;
    AudioSource sfxCrash, sfxHeart;
    AudioChannelPool poolEngineTrans, poolDriveAmbTrans;
    AudioChannelPool poolSteeringWheel, poolTires;
    AudioChannelPool poolDamageTrans;

    private Timeline _speedTransition;
    /// <summary>
    /// Holds the delayed stop of all loops after a crash, so Reset can cancel it.
    /// </summary>
    private Timeline _crashDelayTimeline;

    public Transform ShoulderLoopChannel;
    private AudioSourceStereo _shoulderChannel;
    private Timeline _shoulderTimeline;

    private Side _lastTiresPanSide;

    private void Awake()
    {
      current = this;

      sfxDriveAmbLoop = transform.Find("sfx/sfxDriveAmbLoop").GetComponent<AudioSource>();
      sfxEngineLoop = transform.Find("sfx/sfxEngineLoop").GetComponent<AudioSource>();
      sfxDamageLoop = transform.Find("sfx/sfxDamageLoop").GetComponent<AudioSource>();
      sfxCrash = transform.Find("sfx/sfxCrash").GetComponent<AudioSource>();
      sfxHeart = transform.Find("sfx/sfxHeart").GetComponent<AudioSource>();
      poolEngineTrans = transform.Find("sfx/poolEngineTrans").GetComponent<AudioChannelPool>();
      poolDriveAmbTrans = transform.Find("sfx/poolDriveAmbTrans").GetComponent<AudioChannelPool>();
      poolSteeringWheel = transform.Find("sfx/poolSteeringWheel").GetComponent<AudioChannelPool>();
      poolTires = transform.Find("sfx/poolTires").GetComponent<AudioChannelPool>();
      poolDamageTrans = transform.Find("sfx/poolDamageTrans").GetComponent<AudioChannelPool>();

      _shoulderChannel = new AudioSourceStereo(ShoulderLoopChannel);

      // Stops every source and leaves both sound sets null, so a SwitchSoundset call is needed
      // before Update can use them.
      Reset();
    }

    void Start()
    {
      // Thresholds need Controls; if it is still null here, they are first set on the next steer
      // change.
      if (App.current.Controls != null) {
        UpdateTiltThresholds();
      }
    }

    public void Reset()
    {
      // Assigning through the property restamps SteerTime, which the next line then zeroes.
      SteerSide = Side.Center;
      SteerTime = 0f;
      RoadPosition = 0f;
      RoadTarget = 0f;
      _steering = false;
      _roadVelocity = 0f;

      // Pending timelines are stopped first, so no delayed step can restart or stop audio after
      // the reset.
      if (_speedTransition != null) { _speedTransition.Stop(); }
      if (_crashDelayTimeline != null) { _crashDelayTimeline.Stop(); }
      if (_shoulderTimeline != null) { _shoulderTimeline.Stop(); }

      CurrentSoundSet = null;
      DefaultSoundSet = null;

      poolEngineTrans.StopAll();
      poolDriveAmbTrans.StopAll();
      poolSteeringWheel.StopAll();
      poolTires.StopAll();
      poolDamageTrans.StopAll();

      sfxEngineLoop.Stop();
      sfxDriveAmbLoop.Stop();
      sfxDamageLoop.Stop();
      sfxHeart.Stop();
      sfxCrash.Stop();
      _shoulderChannel.Stop();
    }

    void Update()
    {
      // Nothing runs without an enabled Game or while the app is paused, and this also freezes
      // RoadPosition.
      if (Game.current == null || !Game.current.enabled || App.current.IsGamePaused) {
        return;
      }

      // The Hit branch does not return, so steering and road movement still run after the hit
      // transition.
      if (Game.current.GameState == GameState.Hit) {
        if (ActiveHitTransition != null) {
          DoTransition(ActiveHitTransition);
        }
      }
      else if (Game.current.GameState == GameState.Crashing) {
        // Both sound sets must be set by now; the current set's crash clip is used when it has
        // one.
        sfxCrash.clip = CurrentSoundSet.Crash != null ? CurrentSoundSet.Crash : DefaultSoundSet.Crash;
        sfxCrash.time = 0f;
        sfxCrash.Play();
        sfxHeart.Play();

        if (_speedTransition != null) { _speedTransition.Stop(); }
        if (_shoulderTimeline != null) { _shoulderTimeline.Stop(); }

        // The loops keep playing under the crash sound for CrashStopDelay seconds, and then all
        // pools and loops are stopped.
        _crashDelayTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
          .Hold(Game.current.CrashStopDelay)
          .Do(s => {
            poolEngineTrans.StopAll();
            poolDriveAmbTrans.StopAll();
            poolDamageTrans.StopAll();
            poolTires.StopAll();
            poolSteeringWheel.StopAll();
            sfxEngineLoop.Stop();
            sfxDriveAmbLoop.Stop();
            sfxDamageLoop.Stop();
            _shoulderChannel.Stop();
          })
          .Play();
        return;
      }
      else if (Game.current.GameState == GameState.Crashed) {
        return;
      }

      // Read before any change, so OnSteer receives the side that was held before this frame.
      var oldSide = SteerSide;
      Side newSide;
      // A press is checked before a release, and presses are ignored in Pause; the Pause state
      // itself counts as a release in WasSteeringReleased.
      if (HasNewSteering(out newSide) && Game.current.GameState != GameState.Pause)
      {
        var transSet = ActiveSteerSideTransition;
        if (transSet != null) {
          // The tire volume is set from the closest car before the tire sound starts, and then the
          // channel just used is panned to the new side.
          if (transSet.HasTires) { ApplySkidToTires(transSet, false); }
          DoTransition(transSet);
          if (transSet.HasTires) { poolTires.LastChannelUsedStereo.Pan(newSide); }
        }

        // Setting SteerSide restamps SteerTime, which restarts the behavior curve and the
        // back-skid hold timer.
        SteerSide = newSide;
        // The held direction gets the Out threshold and the other direction the In threshold, so
        // the thresholds change with every side change.
        UpdateTiltThresholds();

        _steering = true;

        ShoulderStart();

        if (OnSteer != null) { OnSteer(newSide, oldSide); }
      }
      else if (WasSteeringReleased())
      {
        var transSet = ActiveSteerBackTransition;
        if (transSet != null) {
          if (transSet.HasTires) { ApplySkidToTires(transSet, true); }
          DoTransition(transSet);
          // SteerSide still holds the released side here, so the tire sound is panned to the
          // opposite side.
          if (transSet.HasTires) { poolTires.LastChannelUsedStereo.Pan(SteerSide == Side.Right ? Side.Left : Side.Right); }
        }

        SteerSide = Side.Center;
        UpdateTiltThresholds();

        _steering = false;

        ShoulderStop();

        if (OnSteer != null) { OnSteer(Side.Center, oldSide); }
      }

      // Read after the side update, so a fresh press or release samples the new behavior's curve
      // from time zero.
      var behavior = ActiveSteerBehavior;
      // The multiplier mirrors the curve: left gives -1, right +1 and center 0, so RoadTarget is 0
      // whenever the side is Center.
      var mul = (SteerSide == Side.Left ? -1f : (SteerSide == Side.Right ? 1f : 0f));

      // The curve is sampled at elapsed steer time divided by TotalTime; 0.5 s into a 2 s behavior
      // samples at 0.25, and a TotalTime of 0 samples at 0.
      RoadTarget = mul * (behavior == null ? 0f : behavior.RoadPosition.Evaluate(
        behavior.TotalTime == 0f ? 0f : (Time.time - SteerTime) / behavior.TotalTime
      ));

      // Spring step: the velocity change grows with the distance to the target, scaled by frame
      // time and SteerForce.
      var newVelocity = (RoadTarget - RoadPosition) * Time.deltaTime * SteerForce;
      if (SteerAcceleration > 0f)
      {
        // With SteerAcceleration above 0, a step that differs from the current velocity by more
        // than the limit becomes the limit with the step's sign; a limit of 0.1, velocity 0 and
        // step 0.3 give 0.1.
        newVelocity = Mathf.Abs(newVelocity - _roadVelocity) <= SteerAcceleration
          ? newVelocity : SteerAcceleration * Mathf.Sign(newVelocity);
      }
      _roadVelocity += newVelocity;
      RoadPosition += _roadVelocity;

      // Drag shrinks the remaining velocity each frame; with SteerDrag 2 at 60 fps about 96.7% is
      // kept per frame.
      _roadVelocity *= (1f - Time.deltaTime * SteerDrag);
    }
    /// <summary>
    /// Per-frame change added to RoadPosition; Reset sets it to zero.
    /// </summary>
    float _roadVelocity;

    bool HasNewSteering(out Side side)
    {
      // Left is checked first, so pressing both buttons in the same frame steers left.
      side = App.current.Controls.SteerLeft.WasPressed ? Side.Left
        : (App.current.Controls.SteerRight.WasPressed ? Side.Right : Side.Center);
      return side != Side.Center;
    }

    bool WasSteeringReleased()
    {
      // Only a side entered by a press can be released, and Pause counts as a release whatever the
      // buttons do.
      if (!_steering) { return false; }
      return Game.current.GameState == GameState.Pause
        || (SteerSide == Side.Left && !App.current.Controls.SteerLeft.IsPressed)
        || (SteerSide == Side.Right && !App.current.Controls.SteerRight.IsPressed);
    }

    void UpdateTiltThresholds()
    {
      var controls = App.current.Controls;

      SteerThreshold threshold = null;
      for (int i = 0; i < SteerThresholds.Length; i++) {
        if (SteerThresholds[i].ControllerType == controls.Controller) {
          threshold = SteerThresholds[i];
          break;
        }
      }

      float thresholdIn, thresholdOut, thresholdMax;
      if (threshold == null) {
        thresholdIn = DefaultSteerThresholdIn;
        thresholdOut = DefaultSteerThresholdOut;
        thresholdMax = 1f;
      }
      else {
        thresholdIn = threshold.In;
        thresholdOut = threshold.Out;
        thresholdMax = threshold.Max;
      }

      // Dividing by Max scales the raw thresholds into 0..1; with In 0.3, Out 0.2 and Max 0.6, the
      // idle side gets 0.5 and the held side about 0.33.
      controls.SteerLeft.StateThreshold = Mathf.Clamp01((SteerSide == Side.Left ? thresholdOut : thresholdIn) / thresholdMax);
      controls.SteerRight.StateThreshold = Mathf.Clamp01((SteerSide == Side.Right ? thresholdOut : thresholdIn) / thresholdMax);
    }

    public Side SteerSide
    {
      get { return _steerSide; }
      set {
        // Every assignment restamps SteerTime, even when the side does not change.
        SteerTime = Time.time;
        _steerSide = value;
      }
    }

    public SteerBehavior ActiveSteerBehavior
    {
      get {
        // Without both sets no behavior applies, and RoadTarget stays 0.
        if (CurrentSoundSet == null || DefaultSoundSet == null) { return null; }
        return SteerSide == Side.Center
          ? ChooseSteerBehavior(CurrentSoundSet.SteerBackBehavior, DefaultSoundSet.SteerBackBehavior)
          : ChooseSteerBehavior(CurrentSoundSet.SteerSideBehavior, DefaultSoundSet.SteerSideBehavior);
      }
    }

    SteerBehavior ChooseSteerBehavior(SteerBehavior currentSet, SteerBehavior defaultSet)
    {
      // A current behavior is used only when it is present and enabled; otherwise the default is
      // returned as it is, even if it is null.
      return currentSet != null && currentSet.IsEnabled ? currentSet : defaultSet;
    }

    /// <summary>
    /// These three properties need both sound sets to be non-null. A transition counts only if it
    /// has at least one channel, and null means there is nothing to play.
    /// </summary>
    public TransitionSoundSet ActiveHitTransition
    {
      get {
        return (CurrentSoundSet.Hit != null && !CurrentSoundSet.Hit.IsEmpty) ? CurrentSoundSet.Hit
          : ((DefaultSoundSet.Hit != null && !DefaultSoundSet.Hit.IsEmpty) ? DefaultSoundSet.Hit : null);
      }
    }

    public TransitionSoundSet ActiveSteerSideTransition
    {
      get {
        return (CurrentSoundSet.SteerSide != null && !CurrentSoundSet.SteerSide.IsEmpty) ? CurrentSoundSet.SteerSide
          : ((DefaultSoundSet.SteerSide != null && !DefaultSoundSet.SteerSide.IsEmpty) ? DefaultSoundSet.SteerSide : null);
      }
    }

    public TransitionSoundSet ActiveSteerBackTransition
    {
      get {
        return (CurrentSoundSet.SteerBack != null && !CurrentSoundSet.SteerBack.IsEmpty) ? CurrentSoundSet.SteerBack
          : ((DefaultSoundSet.SteerBack != null && !DefaultSoundSet.SteerBack.IsEmpty) ? DefaultSoundSet.SteerBack : null);
      }
    }

    public void SwitchSoundsetToDefault(bool withTransition = true)
    {
      // Reapplies the stored default set, which must already have been set through setAsDefault.
      SwitchSoundset(DefaultSoundSet, withTransition, true);
    }

    public void SwitchSoundsetToDefault(TransitionSoundSet transSet)
    {
      SwitchSoundset(DefaultSoundSet, transSet, true);
    }

    public void SwitchSoundset(string soundsetName, bool withTransition = true, bool setAsDefault = false)
    {
      // Only DefaultSoundSets is searched, and the first name match wins; an unknown name logs an
      // error and changes nothing.
      var soundSet = DefaultSoundSets.Where(s => s.Name == soundsetName).FirstOrDefault();
      if (soundSet == null) {
        Debug.LogErrorFormat("Player doesn't have a sound set named '{0}'", soundsetName);
        return;
      }

      SwitchSoundset(soundSet, withTransition, setAsDefault);
    }

    public void SwitchSoundset(PlayerSoundSet soundset, bool withTransition = true, bool setAsDefault = false)
    {
      TransitionSoundSet transSet = null;
      // The first choice is an exact From/To match from the current set, then the first transition
      // whose To matches whatever its From; if neither is found, the switch has no transition.
      if (withTransition) {
        // look for direct transition first then looks for generic to
        if (CurrentSoundSet != null) {
          transSet = Transitions.Where(ts => ts.From == CurrentSoundSet.Name && ts.To == soundset.Name).FirstOrDefault();
        }
        if (transSet == null) {
          transSet = Transitions.Where(ts => ts.To == soundset.Name).FirstOrDefault();
        }
      }

      SwitchSoundset(soundset, transSet, setAsDefault);
    }

    public void SwitchSoundset(PlayerSoundSet soundset, TransitionSoundSet transSet, bool setAsDefault = false)
    {
      if (setAsDefault) { DefaultSoundSet = soundset; }
      CurrentSoundSet = soundset;

      // Speed is set at once; a speed transition in DoTransition may tween it afterward.
      Speed = soundset.Speed;

      DoTransition(transSet);
    }

    public void DoTransition(TransitionSoundSet transSet)
    {
      // Each loop clip comes from the current set and falls back to the default set when it is
      // missing.
      var engine = CurrentSoundSet.EngineLoop != null ? CurrentSoundSet.EngineLoop : DefaultSoundSet.EngineLoop;
      var ambience = CurrentSoundSet.DriveAmbienceLoop != null ? CurrentSoundSet.DriveAmbienceLoop : DefaultSoundSet.DriveAmbienceLoop;
      var damageClips = CurrentSoundSet.DamageLoops != null && CurrentSoundSet.DamageLoops.Length > 0
        ? CurrentSoundSet.DamageLoops : DefaultSoundSet.DamageLoops;
      // The damage loop is picked by hit count and clamped to the last clip, so three clips and
      // five hits give index 2; no clips means no damage clip.
      var damage = damageClips.Length > 0 ? damageClips[Mathf.Clamp(Game.current.Hits, 0, damageClips.Length - 1)] : null;

      var speedTransitionDelay = 0f;
      if (transSet != null && transSet.HasEngine) {
        // The delay the engine transition returns becomes the length of the speed tween below;
        // without an engine transition it stays 0.
        speedTransitionDelay = poolEngineTrans.ChannelTransition(transSet.Engine, sfxEngineLoop, true, forceClip: engine);
      }
      else {
        AudioChannelPool.ChangeChannelClip(sfxEngineLoop, engine, 0f);
      }

      if (transSet != null && transSet.HasDriveAmbience) {
        poolDriveAmbTrans.ChannelTransition(transSet.DriveAmbience, sfxDriveAmbLoop, true, forceClip: ambience);
      }
      else {
        AudioChannelPool.ChangeChannelClip(sfxDriveAmbLoop, ambience, 0f);
      }

      // Damage transitions are indexed by the current hit count and are used only when that entry
      // exists and has a type.
      if (transSet != null && transSet.HasDamage && Game.current.Hits < transSet.Damage.Length && transSet.Damage[Game.current.Hits].TransitionType != AudioTransitionType.None) {
        poolDamageTrans.ChannelTransition(transSet.Damage[Game.current.Hits], sfxDamageLoop, true, forceClip: damage);
      }
      else {
        AudioChannelPool.ChangeChannelClip(sfxDamageLoop, damage, 0f);
      }

      if (transSet != null && transSet.HasSteeringWheel) {
        // The steering wheel and tires pass no loop source and route to their own mixer groups.
        poolSteeringWheel.ChannelTransition(transSet.SteeringWheel, null, true, SteeringWheelMixerGroup);
      }

      if (transSet != null && transSet.HasTires) {
        poolTires.ChannelTransitionStereo(transSet.Tires, null, true, TiresMixerGroup);
      }

      if (transSet != null && transSet.SpeedTransition != SpeedTransitionType.None) {
        // A running speed tween is replaced, not combined with the new one.
        if (_speedTransition != null) { _speedTransition.Stop(); }

        // Absolute maps the curve between SpeedStart and SpeedEnd. Relative scales the current
        // set's Speed by the curve, so a curve value of 0.5 with Speed 20 gives 10.
        var speedTransAbsolute = transSet.SpeedTransition == SpeedTransitionType.Absolute;
        _speedTransition = TimelineExtenstions.Timeline(this, TimelineMode.Update)
          .Tween(speedTransitionDelay, s => {
            Speed = speedTransAbsolute
              ? Mathf.Lerp(transSet.SpeedStart, transSet.SpeedEnd, transSet.SpeedCurve.Evaluate(s.Time))
              : (current.CurrentSoundSet.Speed * transSet.SpeedCurve.Evaluate(s.Time));
          })
          .Play();
      }
    }

    void ApplySkidToTires(TransitionSoundSet transition, bool back)
    {
      float limitIn, limitOut, approach;
      if (!back) {
        limitIn = SkidSideVolumeMin;
        limitOut = SkidSideVolumeMax;
        var car = Game.current.GetClosestCar();
        // approach rises as the closest car's approach end nears: with SkidApproachLimit 1, 0.25 s
        // left gives 0.75, 1 s or more gives 0, and no car gives 0.
        approach = car == null ? 0f : 1f - Mathf.Clamp01((car.ApproachStartTime + car.ApproachTime - Time.time) / SkidApproachLimit);
      }
      else {
        limitIn = SkidBackVolumeMin;
        limitOut = SkidBackVolumeMax;
        var deltaTime = Time.time - SteerTime;
        // A quick release skids loudest: 0.75 s into a 3 s hold limit gives an approach of 0.75,
        // which puts the volume three quarters of the way from min to max.
        approach = 1f - Mathf.Clamp01(deltaTime / SkidBackHoldLimit);
      }
      // The value is written into the transition object itself, so it stays there until the next
      // skid call overwrites it.
      transition.Tires.ClipTransition.TransitionVolume = Mathf.Lerp(limitIn, limitOut, approach);
    }

    void ShoulderStart()
    {
      // A pending fade-out is stopped so that its final Stop cannot cut off the restarted loop.
      if (_shoulderTimeline != null) { _shoulderTimeline.Stop(); }
      _shoulderChannel.Stop();
      _shoulderChannel.Pan(SteerSide);
      _shoulderChannel.time = 0f;
      _shoulderChannel.volume = 0f;
      // The loop starts silent after ShoulderFadeInDelay, and its volume follows s.Time up to full
      // over ShoulderFadeInTime.
      _shoulderTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
        .Hold(ShoulderFadeInDelay)
        .Do(s => {
          _shoulderChannel.Play();
        })
        .Tween(ShoulderFadeInTime, s => {
          _shoulderChannel.volume = s.Time;
        })
        .Play();
    }

    void ShoulderStop()
    {
      if (_shoulderTimeline != null) { _shoulderTimeline.Stop(); }
      // The volume follows 1 minus s.Time over ShoulderFadeOutTime, and the loop is stopped only
      // after the tween completes.
      _shoulderTimeline = TimelineExtenstions.Timeline(this, TimelineMode.Update)
        .Tween(ShoulderFadeOutTime, s => {
          _shoulderChannel.volume = 1f - s.Time;
        })
        .Wait()
        .Do(s => {
          _shoulderChannel.Stop();
        })
        .Play();
    }
  }

  /// <summary>
  /// In Player, null or empty clip, transition and behavior fields fall back to the default set's
  /// fields; Name and Speed do not.
  /// </summary>
  [System.Serializable]
  public class PlayerSoundSet
  {
    public string Name;
    public float Speed;
    public AudioClip EngineLoop;
    public AudioClip DriveAmbienceLoop;
    public AudioClip[] DamageLoops;
    public AudioClip Crash;
    public TransitionSoundSet Hit;
    public TransitionSoundSet SteerSide, SteerBack;
    public SteerBehavior SteerSideBehavior, SteerBackBehavior;
  }

  [System.Serializable]
  public class TransitionSoundSet
  {
    public string Name;
    /// <summary>
    /// From and To are matched against PlayerSoundSet names by SwitchSoundset.
    /// </summary>
    public string From, To;
    public AudioTransition Engine;
    public AudioTransition DriveAmbience;
    public AudioTransition[] Damage;
    public AudioTransition SteeringWheel;
    public AudioTransition Tires;
    public SpeedTransitionType SpeedTransition;
    public AnimationCurve SpeedCurve;
    public float SpeedStart, SpeedEnd;

    public bool HasEngine { get { return Engine != null && Engine.TransitionType != AudioTransitionType.None; } }
    public bool HasDriveAmbience { get { return DriveAmbience != null && DriveAmbience.TransitionType != AudioTransitionType.None; } }
    public bool HasSteeringWheel { get { return SteeringWheel != null && SteeringWheel.TransitionType != AudioTransitionType.None; } }
    public bool HasTires { get { return Tires != null && Tires.TransitionType != AudioTransitionType.None; } }
    public bool HasDamage { get { return Damage != null && Damage.Length > 0; } }

    /// <summary>
    /// The speed transition is not checked, so a set that only changes speed counts as empty in the
    /// Active lookups.
    /// </summary>
    public bool IsEmpty { get { return !HasEngine && !HasDriveAmbience && !HasTires && !HasSteeringWheel && !HasDamage; } }
  }

  [System.Serializable]
  public class SteerBehavior
  {
    public bool IsEnabled;
    public AnimationCurve RoadPosition;
    public float TotalTime;
  }

  [System.Serializable]
  public class SteerThreshold
  {
    public ControllerType ControllerType;
    public float In;
    public float Out;
    /// <summary>
    /// Scales In and Out into the 0..1 range used by the steer controls.
    /// </summary>
    public float Max = 1f;
  }

  [System.Serializable]
  public enum SpeedTransitionType
  {
    None,
    Absolute,
    Relative
  }

  [System.Serializable]
  public enum Side
  {
    Center,
    Left,
    Right
  }
}
