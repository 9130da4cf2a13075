// Stand-in for the Unity engine (UnityEngine.StateMachineBehaviour, UnityEngine.Experimental.Director.AnimatorControllerPlayable), written from this game's callers.
namespace UnityEngine
{
    /// <summary>Behaviour of an Animator state: the Animator calls OnStateEnter (4-argument form) when the state is
    /// entered and OnStateExit when it is left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex,
            Experimental.Director.AnimatorControllerPlayable controller) { }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}

namespace UnityEngine.Experimental.Director
{
    public struct AnimatorControllerPlayable { }
}
