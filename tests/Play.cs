using System;
using System.Collections.Generic;
using System.Linq;
using OblaNia.BlindDrive;
using OblaNia.BlindDrive.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlindDrive.Tests
{
    /// <summary>Runs the game as the example host does: scenes from Scenes.Register, a Loader, frames and keys.</summary>
    public static class Play
    {
        public const float Dt = 0.05f;
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> Sounds = new List<string>();

        public static MenuShared Menu => App.current.Menu;
        public static BlindDriveMenu Twine => Menu.Twine;
        public static string Passage => Twine.CurrentPassageName;

        /// <summary>Reset, register the scenes, load `app` with a Loader; prefs are set before the start.</summary>
        public static void Start(params string[] prefs)
        {
            EngineHost.Reset();
            UnityEngine.Random.InitState(7);
            Log.Clear();
            Sounds.Clear();
            Scenes.Register();
            EngineHost.Output += Log.Add;
            EngineHost.SoundStarted += (source, clip) => Sounds.Add(clip.name);
            foreach (var p in prefs)
                if (p == "headphones") DetectHeadset.Detected = true; else PlayerPrefs.SetString(p, "true");
            new GameObject("loader").AddComponent<Loader>();
            Run(0.5f);
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f; t += Dt) EngineHost.Step(Dt);
        }

        /// <summary>Steps until the condition holds (at most the given seconds).</summary>
        public static bool Until(Func<bool> done, float seconds = 10f)
        {
            for (float t = 0; t < seconds; t += Dt)
            {
                if (done()) return true;
                EngineHost.Step(Dt);
            }
            return done();
        }

        public static void Press(KeyCode key)
        {
            EngineHost.SetKey(key, true);
            EngineHost.Step(Dt);
            EngineHost.SetKey(key, false);
            EngineHost.Step(Dt);
        }

        public static void Link(string link) { Menu.DoLink(link); Run(0.1f); }

        public static void To(string passage, float seconds = 10f) =>
            Assert.True(Until(() => Passage == passage, seconds), "at '" + Passage + "', not '" + passage + "'");

        /// <summary>A later run (sound check and controller done) at the main menu.</summary>
        public static void MainMenu(params string[] prefs)
        {
            Start(new[] { "done-soundcheck", "done-controller" }.Concat(prefs).ToArray());
            Press(KeyCode.Return);
            To("main menu");
            Run(0.1f);
        }

        /// <summary>From the main menu, a chapter button's path into the game at the given passage.</summary>
        /// <remarks>Cars are paused (set the moment the game is there) unless asked for.</remarks>
        public static void InGame(string passage = "start", bool cars = false)
        {
            MainMenu();
            Link("chapters");
            Menu.MainMenu.Chapters_Select(passage, StoryContinueType.LevelSelect);
            Assert.True(Until(() => Game.current != null && (Game.current.PauseCars = !cars) == !cars && Level != null));
            To("ingame");
            Run(0.2f);   // the first passage's first events
        }

        public static string Level => Game.current.StoryManager.Story.CurrentPassageName;

        public static Car Prefab(int group = 0, int index = 0) => Game.current.DefaultCarGroups[group].Prefabs[index];

        /// <summary>A car on the given side; it arrives after 5 s (2 s buffer, 3 s approach).</summary>
        public static Car CarOn(Side side) => Game.current.GenerateCar(Prefab(), side);

        public static bool Active(Component c) => c.gameObject.activeInHierarchy;
        public static bool Heard(string clip) => Sounds.Contains(clip);
        public static bool Logged(string start) => Log.Any(l => l.StartsWith(start));
    }
}
