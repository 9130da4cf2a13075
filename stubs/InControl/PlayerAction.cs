// Replacement for InControl's PlayerAction (each action of the game's Controls), written from this game's callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    // Bindings: AddDefaultBinding(Key) reads a key of the engine stand-in (Input.GetKey): 1 held, 0 not.
    // AddDefaultBinding(Func<float>) reads an analog value each frame, e.g. accelerometer tilt
    // `() => -Input.acceleration.x`, clamped to 0..1 (return 0 while it should not count).
    // Once a frame (see PlayerActionSet) Value becomes the largest binding value, IsPressed
    // Value > StateThreshold, WasPressed true on the frame IsPressed turns true.
    public class PlayerAction
    {
        readonly List<KeyCode> _keys = new List<KeyCode>();
        readonly List<Func<float>> _analogs = new List<Func<float>>();

        internal PlayerAction(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public float StateThreshold { get; set; } = 0.5f;

        public float Value { get; private set; }

        public bool IsPressed { get; private set; }

        public bool WasPressed { get; private set; }

        public static implicit operator bool(PlayerAction action)
        {
            return action != null && action.IsPressed;
        }

        public void AddDefaultBinding(Key key)
        {
            _keys.Add(ToKeyCode(key));
        }

        public void AddDefaultBinding(Func<float> analog)
        {
            _analogs.Add(analog);
        }

        internal void Update()
        {
            float value = 0f;
            foreach (KeyCode key in _keys)
            {
                if (Input.GetKey(key)) { value = 1f; }
            }
            foreach (Func<float> analog in _analogs)
            {
                value = Math.Max(value, Math.Clamp(analog(), 0f, 1f));
            }
            bool wasDown = IsPressed;
            Value = value;
            IsPressed = value > StateThreshold;
            WasPressed = IsPressed && !wasDown;
        }

        static KeyCode ToKeyCode(Key key)
        {
            switch (key)
            {
                case Key.LeftArrow: return KeyCode.LeftArrow;
                case Key.RightArrow: return KeyCode.RightArrow;
                case Key.UpArrow: return KeyCode.UpArrow;
                case Key.DownArrow: return KeyCode.DownArrow;
                case Key.Return: return KeyCode.Return;
                case Key.Escape: return KeyCode.Escape;
                case Key.P: return KeyCode.P;
                case Key.S: return KeyCode.S;
                default: throw new ArgumentOutOfRangeException(nameof(key));
            }
        }
    }
}
