// Stand-in for the Unity engine (UnityEngine.ScriptableObject, base of StateMachineBehaviour), written from this game's callers.
namespace UnityEngine
{
    public class ScriptableObject : Object { }
}
