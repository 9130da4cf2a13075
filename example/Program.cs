using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace OblaNia.BlindDrive.Example
{
    /// <summary>
    /// The start: builds the scenes through Scenes, loads the first one with a Loader as the engine would, then runs
    /// frames in real time, turns console keys into the engine stand-in's key states and prints what the player sees
    /// and hears (ConsoleView). Options: --headphones (the headphone detector reports headphones).
    /// </summary>
    public static class Program
    {
        const double FrameTime = 1.0 / 30.0;

        public static int Main(string[] args)
        {
            DetectHeadset.Detected = args.Contains("--headphones");
            // The engine keeps PlayerPrefs per user.
            EngineHost.UsePrefsFile(System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
                "BlindDrive", "prefs"));

            var view = new ConsoleView();
            Scenes.Register();
            view.Attach();

            // The first scene's only object, as in the built player: it loads scene "app".
            new GameObject("loader").AddComponent<Loader>();

            var keys = new KeyInput(view);
            view.Print(keys.Help);

            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!EngineHost.QuitRequested && !keys.QuitAsked)
            {
                double now = clock.Elapsed.TotalSeconds;
                keys.Poll(now);
                EngineHost.Step((float)Math.Min(Math.Max(now - last, 0.001), 0.1));
                last = now;
                view.AfterFrame();

                double wait = last + FrameTime - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            view.Print(EngineHost.QuitRequested ? "the game quit" : "quit");
            return 0;
        }
    }

    /// <summary>
    /// Console keys to the engine's key states. A terminal sends a key once, then, after a delay, repeats it quickly
    /// while it is held. So a key is held from its first press until no repeat came for a while (the first window
    /// covers the terminal's delay before repeating). A second press that no quick repeat follows was a new tap: the
    /// key is released and pressed again. When stdin is not a terminal, each line names a key to tap ("left"),
    /// optionally with how long to hold it ("left 2"), or is "wait SECONDS"; the end of the input quits.
    /// </summary>
    sealed class KeyInput
    {
        const double FirstRepeatWindow = 0.7; // the terminal's delay before it starts repeating a held key
        const double RepeatWindow = 0.25;     // held while repeats keep coming at least this often
        const double RepeatGap = 0.1;         // repeats of a held key come faster than this

        sealed class Held { public double until; public int events; public bool unsure; }

        readonly ConsoleView _view;
        readonly bool _redirected;
        readonly Dictionary<KeyCode, Held> _held = new Dictionary<KeyCode, Held>();
        readonly HashSet<KeyCode> _changedNow = new HashSet<KeyCode>();
        readonly Dictionary<KeyCode, double> _pressNext = new Dictionary<KeyCode, double>(); // key, how long to hold
        readonly ConcurrentQueue<(string name, double hold)> _lines = new ConcurrentQueue<(string, double)>();
        volatile bool _inputEnded;

        public bool QuitAsked { get; private set; }

        public string Help =>
            "keys: arrows = move / steer (hold), Enter = choose, Escape = back, P = pause, S = skip dialog, " +
            "Tab = point at the next button (the pointer), Q = quit";

        public KeyInput(ConsoleView view)
        {
            _view = view;
            _redirected = Console.IsInputRedirected;
            if (_redirected)
            {
                var reader = new Thread(ReadLines) { IsBackground = true };
                reader.Start();
            }
        }

        public void Poll(double now)
        {
            _changedNow.Clear();
            foreach (var pair in _pressNext) Press(pair.Key, now, pair.Value);
            _pressNext.Clear();

            if (_redirected)
            {
                // A line whose key went up or down this frame waits for the next one, so every tap is seen.
                while (_lines.TryPeek(out var line) && Named(line.name, line.hold, now)) _lines.TryDequeue(out _);
                if (_inputEnded && _lines.IsEmpty && _held.Count == 0) QuitAsked = true;
            }
            else
            {
                while (!QuitAsked && Console.KeyAvailable) Typed(Console.ReadKey(intercept: true), now);
            }

            foreach (var pair in _held.ToArray())
                if (now >= pair.Value.until)
                {
                    EngineHost.SetKey(pair.Key, false);
                    _held.Remove(pair.Key);
                    // The second press was not followed by repeats: it was a tap of its own.
                    if (pair.Value.unsure) _pressNext[pair.Key] = 0;
                }
        }

        void Typed(ConsoleKeyInfo info, double now)
        {
            switch (info.Key)
            {
                case ConsoleKey.Q: QuitAsked = true; return;
                case ConsoleKey.Tab: _view.PointAtNextButton(); return;
            }
            KeyCode? key = info.Key switch
            {
                ConsoleKey.LeftArrow => KeyCode.LeftArrow,
                ConsoleKey.RightArrow => KeyCode.RightArrow,
                ConsoleKey.UpArrow => KeyCode.UpArrow,
                ConsoleKey.DownArrow => KeyCode.DownArrow,
                ConsoleKey.Enter => KeyCode.Return,
                ConsoleKey.Escape => KeyCode.Escape,
                ConsoleKey.Spacebar => KeyCode.Space,
                ConsoleKey.P => KeyCode.P,
                ConsoleKey.S => KeyCode.S,
                _ => null,
            };
            if (key == null) return;

            if (!_held.TryGetValue(key.Value, out var held))
            {
                Press(key.Value, now, hold: 0);
                return;
            }
            held.events++;
            if (held.events == 2)
            {
                // A repeat or a second tap: a quick next repeat tells.
                held.unsure = true;
                held.until = now + RepeatGap;
            }
            else
            {
                held.unsure = false;
                held.until = now + RepeatWindow;
            }
        }

        void Press(KeyCode key, double now, double hold)
        {
            _changedNow.Add(key);
            EngineHost.SetKey(key, true);
            _held[key] = new Held { events = 1, until = now + (hold > 0 ? hold : FirstRepeatWindow) };
        }

        bool Named(string name, double hold, double now)
        {
            switch (name)
            {
                case "q": case "quit": QuitAsked = true; return true;
                case "tab": _view.PointAtNextButton(); return true;
            }
            KeyCode? key = name switch
            {
                "left" => KeyCode.LeftArrow,
                "right" => KeyCode.RightArrow,
                "up" => KeyCode.UpArrow,
                "down" => KeyCode.DownArrow,
                "enter" => KeyCode.Return,
                "esc" or "escape" => KeyCode.Escape,
                "space" => KeyCode.Space,
                "p" => KeyCode.P,
                "s" => KeyCode.S,
                _ => null,
            };
            if (key == null)
            {
                _view.Print("unknown key '" + name + "'");
                return true;
            }
            if (_changedNow.Contains(key.Value) || _pressNext.ContainsKey(key.Value)) return false;
            if (_held.Remove(key.Value))
            {
                // Still held from the line before: released now, pressed again on the next frame.
                EngineHost.SetKey(key.Value, false);
                _changedNow.Add(key.Value);
                _pressNext[key.Value] = hold > 0 ? hold : 0.1;
            }
            else
            {
                Press(key.Value, now, hold > 0 ? hold : 0.1);
            }
            return true;
        }

        void ReadLines()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var parts = line.Trim().ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                double seconds = 0;
                if (parts.Length > 1) double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
                if (parts[0] == "wait") Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else _lines.Enqueue((parts[0], seconds));
            }
            _inputEnded = true;
        }
    }
}
