// Stand-in for the Unity engine (UnityEngine.Animator), written from this game's callers: named states with a length
// and their StateMachineBehaviours, given by the scene builder with AddState; parameters; no curves are animated.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Director;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public const string DefaultState = "default";

        [Serializable]
        class State
        {
            public string name;
            public float length;
            public StateMachineBehaviour[] behaviours;
        }

        [Serializable]
        class Parameter
        {
            public int id;
            public object value;
            public bool trigger;
        }

        readonly List<State> _states = new List<State>();
        readonly List<Parameter> _parameters = new List<Parameter>();
        State _current;
        bool _entered;
        float _normalizedTime;

        public float speed { get; set; } = 1f;

        /// <summary>Builder: the bool parameter whose turning true sends any state but `default` back to `default`
        /// (the game's wave skip switch).</summary>
        public string exitBool { get; set; }

        /// <summary>Builder: adds a state; the one named `default` is where the animator starts and returns to.</summary>
        public void AddState(string name, float length, params StateMachineBehaviour[] behaviours)
        {
            var state = new State { name = name, length = length, behaviours = behaviours ?? new StateMachineBehaviour[0] };
            _states.Add(state);
            if (name == DefaultState && (_current == null || _current.name == DefaultState) && !_entered) _current = state;
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get(id) is bool b && b;
        public void SetInteger(string name, int value) => Set(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, value);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get(id) is int i ? i : 0;
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get(id) is float f ? f : 0f;

        /// <summary>Sets the trigger (read with GetBool); if a state has its name, the next update plays that state
        /// and uses the trigger up.</summary>
        public void SetTrigger(string name) => Set(StringToHash(name), true, trigger: true);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            _current == null ? default : new AnimatorStateInfo(_current.name, _current.length, _normalizedTime);

        /// <summary>Leaves the current state (OnStateExit of its behaviours), then enters the named one (OnStateEnter)
        /// at the given normalized time.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            var next = _states.Find(s => s.name == stateName);
            if (next == null)
            {
                Debug.LogWarning("Animator.Play: State could not be found: " + stateName);
                return;
            }
            ChangeState(next, normalizedTime);
        }

        void ChangeState(State next, float normalizedTime)
        {
            var old = _current;
            if (old != null && _entered)
            {
                var oldInfo = GetCurrentAnimatorStateInfo(0);
                foreach (var b in old.behaviours) b.OnStateExit(this, oldInfo, 0);
            }
            _current = next;
            _normalizedTime = normalizedTime;
            Enter();
        }

        void Enter()
        {
            _entered = true;
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var b in _current.behaviours) b.OnStateEnter(this, info, 0, new AnimatorControllerPlayable());
        }

        // Runs while enabled and active: enters the first state, fires triggers and the exit bool, advances the
        // current state by scaled time * speed, and sends a finished state back to `default`.
        internal override void EngineUpdate()
        {
            if (_current == null) return;
            if (!_entered) Enter();

            foreach (var state in _states)
            {
                var p = Find(StringToHash(state.name));
                if (p == null || !p.trigger || !(p.value is bool on && on)) continue;
                p.value = false;
                ChangeState(state, 0f);
                return;
            }

            if (_current.name == DefaultState) { Advance(); return; }
            var home = _states.Find(s => s.name == DefaultState);
            if (home != null && exitBool != null && GetBool(exitBool)) { ChangeState(home, 0f); return; }
            Advance();
            if (home != null && _normalizedTime >= 1f - 1e-5f) ChangeState(home, 0f);
        }

        void Advance()
        {
            if (_current.length > 0f) _normalizedTime += Time.deltaTime * speed / _current.length;
            else _normalizedTime = 1f;
        }

        void Set(int id, object value, bool trigger = false)
        {
            var p = Find(id);
            if (p == null) _parameters.Add(new Parameter { id = id, value = value, trigger = trigger });
            else { p.value = value; p.trigger = trigger; }
        }

        Parameter Find(int id) => _parameters.Find(x => x.id == id);
        object Get(int id) => Find(id)?.value;
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;

        internal AnimatorStateInfo(string name, float length, float normalizedTime)
        {
            _name = name;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name) => _name == name;
    }
}
