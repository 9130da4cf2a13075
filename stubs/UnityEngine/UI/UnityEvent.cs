// Stand-in for the Unity engine (UnityEngine.Events.UnityEvent, UnityAction), written from this game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);

        /// <summary>Calls the listeners in the order they were added (those present when Invoke began).</summary>
        public void Invoke()
        {
            foreach (var call in _calls.ToArray()) call();
        }
    }
}
