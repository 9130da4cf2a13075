/*
 * An animator state behaviour that copies a wave's settings into Game when its state is entered,
 * and reports the wave's end when the state is left. Zero or missing values keep Game's current
 * values, except CarFreqModifier, which is copied even when it is zero.
 */
using UnityEngine;

namespace OblaNia.BlindDrive
{
  public class Wave : StateMachineBehaviour
  {
    public float CarBufferTime;
    public float HitPauseTime;
    public float CarFreqModifier;
    public CarGroup[] CarGroups;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller)
    {
      base.OnStateEnter(animator, stateInfo, layerIndex, controller);
      Game.current.WaveIsStarting = false;
      if (CarBufferTime > 0f) { Game.current.CarBufferTime = CarBufferTime; }
      if (HitPauseTime > 0f) { Game.current.HitPauseTime = HitPauseTime; }
      Game.current.CarFreqModifier = CarFreqModifier;
      // A null or empty group list keeps the previous wave's car groups.
      if (CarGroups != null && CarGroups.Length > 0) { Game.current.CarGroups = CarGroups; }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      base.OnStateExit(animator, stateInfo, layerIndex);
      // When the animator's WaveSkipSwitch bool is set, leaving the state does not report the wave
      // as ended.
      if (!animator.GetBool(Game.WaveSkipSwitch)) {
        Game.current.WaveHasEnded(true);
      }
    }
  }
}
