/*
 * Pins down rules of the game, menus, audio pools and story queue with xUnit tests against the
 * engine host. Scenes start through InGame or MainMenu, and time moves through Run or
 * EngineHost.Step. Results are read back from Game.current and App.current, from logged messages
 * and from sounds heard. Game state is shared through those statics, so most tests open by
 * starting a scene or calling EngineHost.Reset before touching it.
 */
using System;
using System.Linq;
using OblaNia.BlindDrive;
using UnityEngine;
using Xunit;
using static BlindDrive.Tests.Play;

namespace BlindDrive.Tests
{
    /// <summary>The rules and branches the menus and the game rest on.</summary>
    public class Rules
    {
        /// <summary>
        /// G reads Game.current on every access, so it always follows the game made current by the
        /// last InGame call.
        /// </summary>
        static Game G => Game.current;

        [Fact]
        public void Game_CarGroupsByWeight_WithinApproachTimeRange()
        {
            InGame("start");
            G.GodMode = true;
            Car car = Prefab(), truck = Prefab(0, 1), bike = Prefab(1);   // 3 s, 4.5 s (weight 3); 2.5 s (weight 1)
            // Car and truck share a group of weight 3 and the bike has weight 1, so the bike
            // should come up in about 1/4 of draws, about 100 of 400. The 70 to 130 range leaves
            // room for random spread.
            int bikes = Enumerable.Range(0, 400).Count(_ => G.GenerateCar().Prefab == bike);
            Assert.InRange(bikes, 70, 130);
            G.CarApproachTime = new Vector2(4.5f, 3f);   // either order, bounds included: the motorbike is out
            var picked = Enumerable.Range(0, 40).Select(_ => G.GenerateCar().Prefab).ToList();
            Assert.True(picked.Contains(car) && picked.Contains(truck) && !picked.Contains(bike));
            // An explicit prefab list and side still pass through the 3 to 4.5 s window, so the
            // bike is filtered out and only the car can come back.
            Assert.DoesNotContain(bike, Enumerable.Range(0, 20).Select(_ => G.GenerateCar(new[] { car, bike }, Side.Left).Prefab));
            // A zero-width window at exactly 2.5 s leaves only the bike, which shows that both
            // bounds are inclusive.
            G.CarApproachTime = new Vector2(2.5f, 2.5f);
            Assert.All(Enumerable.Range(0, 10), _ => Assert.Same(bike, G.GenerateCar().Prefab));
            G.CarApproachTime = new Vector2(2f, 5f);
            // The 2 to 5 s window fits every prefab, but the group with weight 0 is never drawn,
            // so all 20 draws give the truck.
            G.CarGroups = new[] { new CarGroup { Weight = 0f, Prefabs = new[] { car } }, new CarGroup { Weight = 1f, Prefabs = new[] { truck } } };
            Assert.All(Enumerable.Range(0, 20), _ => Assert.Same(truck, G.GenerateCar().Prefab));
            // No prefab fits a 1 to 2 s window, so GenerateCar returns null and logs a warning
            // rather than throwing.
            G.CarApproachTime = new Vector2(1f, 2f);
            Assert.Null(G.GenerateCar());
            Assert.True(Logged("Warning: Can't generate car - no valid car groups available."));
        }

        [Fact]
        public void Game_RegisterPoints_ALifeBackPerMilestoneReachedWhileHit()
        {
            InGame("start");   // PointsPerLife 5
            // The 0.1 s run gives the Hit state time to fall back to Driving, as the next test
            // checks.
            void Hit() { G.RegisterHit(null, Side.Left); Run(0.1f); }
            G.RegisterPoints(4);
            Hit();
            G.RegisterPoints(1);
            // Reaching 5 points while hit buys that life back: hits drop to 0 and the extra-life
            // sound plays.
            Assert.Equal((5, 0), (G.Points, G.Hits));
            Assert.True(Heard("extra-life"));
            G.RegisterPoints(5);   // 10 passed with no hit: not kept for later
            Hit();
            G.RegisterPoints(4);
            // Going from 10 to 14 crosses no multiple of 5, so the hit stays.
            Assert.Equal((14, 1), (G.Points, G.Hits));
            G.RegisterPoints(1);
            // Crossing 15 removes the hit.
            Assert.Equal((15, 0), (G.Points, G.Hits));
            Hit();
            Hit();
            G.RegisterPoints(12);   // past 20 and 25: one life only
            // Two hits, then 15 to 27 crosses both 20 and 25, yet only one hit comes off, which
            // leaves 1.
            Assert.Equal((27, 1), (G.Points, G.Hits));
            G.CutsceneEnter();
            // Points registered during a cutscene are dropped, and the total stays at 27.
            G.RegisterPoints(5);
            Assert.Equal(27, G.Points);
        }

        [Fact]
        public void Game_RegisterHit_CountsAlways_ChangesStateOnlyWhileDriving()
        {
            InGame("start");
            G.CutsceneEnter();
            // Three hits during a cutscene are added to Hits, but the state stays Cutscene and the
            // story passage does not move.
            G.RegisterHit(null, Side.Left, 3);
            Run(0.2f);
            Assert.Equal((GameState.Cutscene, 3), (G.GameState, G.Hits));
            Assert.Equal("ingame", Passage);
            G.CutsceneExit();
            // Hits is cleared by hand so that the next hits are counted from zero.
            G.Hits = 0;
            G.RegisterHit(null, Side.Right);
            Assert.Equal((GameState.Hit, Side.Right), (G.GameState, G.HitSide));
            Run(0.1f);
            Assert.Equal(GameState.Driving, G.GameState);
            // After 0.1 s the state is back to Driving while IsHitPaused stays set, and it clears
            // within 3 s.
            Assert.True(G.IsHitPaused);
            Run(3f);
            Assert.False(G.IsHitPaused);
            // Two more hits on top of the one already taken make 3, and the game ends Crashed.
            G.RegisterHit(null, Side.Left, 2);
            Run(0.1f);
            Assert.Equal(GameState.Crashed, G.GameState);
            G.CutsceneEnter();
            // Entering a cutscene from Crashed is refused: the state is unchanged and an error is
            // logged.
            Assert.Equal(GameState.Crashed, G.GameState);
            Assert.True(Logged("Error: Cutscene mode can only be entered while Game is in Driving state"));
        }

        [Fact]
        public void Game_ZoneEnterContinueExit_Errors()
        {
            InGame("start");
            Assert.True(G.ZoneEnter("rain") > 0f);
            // A second zone cannot start while one is active: it returns 0 and logs an error.
            Assert.Equal(0f, G.ZoneEnter("tunnel"));
            Assert.True(Logged("Error: Can't enter zone 'tunnel' because a different zone is still active."));
            Assert.Equal(0f, G.ZoneContinue("tunnel"));   // yields to the active zone
            Assert.Equal("rain", G.CurrentZone.name);
            // Leaving the zone returns 3 s here. A second exit with no zone active returns 0.
            Assert.Equal(3f, G.ZoneExit());
            Assert.Equal(0f, G.ZoneExit());
            // An unknown zone name returns 0 from both ZoneEnter and ZoneContinue and leaves no
            // zone current.
            Assert.Equal(0f, G.ZoneEnter("moon"));
            Assert.True(Logged("Error: Can't find zone 'moon'"));
            Assert.Equal(0f, G.ZoneContinue("moon"));
            Assert.Null(G.CurrentZone);
        }

        [Theory]
        [InlineData(ControllerType.Keyboard, -1, ControllerType.Tilt)]
        [InlineData(ControllerType.Tilt, -1, ControllerType.Keyboard)]
        [InlineData(ControllerType.Keyboard, 1, ControllerType.Keyboard)]
        [InlineData(ControllerType.Tilt, 0, ControllerType.Tilt)]
        public void Options_ControlsCycleWrapsAndSkipsUnavailable(ControllerType from, int unavailable, ControllerType to)
        {
            MainMenu();
            // Platform 0 makes that controller entry unavailable, and -1 leaves both available.
            // With one entry out, the cycle stays on the controller it started from.
            if (unavailable >= 0) Menu.Options_ControllerSettings[unavailable].Platform = 0;
            App.current.Controls.Controller = from;
            // Opening options and then choosing controls moves the controller one step: Keyboard
            // goes to Tilt, and Tilt wraps back to Keyboard.
            Link("options");
            Link("controls");
            Assert.Equal(to, App.current.Controls.Controller);
        }

        [Fact]
        public void Options_BackGoesWhereEntered_SubscreensKeepTheEntry()
        {
            MainMenu();
            Link("options");
            Link("controller");
            To("controller", 1);
            Link("back");
            To("options", 2);
            Link("credits");
            // The credits back button becomes active only after the screen has run for 0.5 s.
            Run(0.5f);
            Assert.True(Active(Menu.Credits_ButtonBack));
            Link("back");
            To("options", 1);
            // The sound check runs through several screens and still returns to options.
            Link("sound check");
            Link("continue");
            Link("skip");
            Link("continue");
            To("options", 3);
            Link("back");
            To("main menu", 1);
            Link("newgame");
            To("ingame", 3);
            Run(0.1f);
            Press(KeyCode.P);
            Link("options");
            // Options opened from the pause menu hide the controller link, the sound check and the
            // credits. Back then returns to the pause menu while the game stays paused.
            Assert.False(Twine.HasLink("controller") || Active(Menu.Options_SoundcheckButton) || Active(Menu.Options_CreditsButton));
            Link("back");
            To("pause menu", 1);
            Assert.True(App.current.IsGamePaused);
        }

        /// <summary>
        /// Each clip has 1000 samples, one channel and 1000 Hz, so it lasts 1 s.
        /// </summary>
        static AudioClip Clip(string name) => AudioClip.Create(name, 1000, 1, 1000, false);
        /// <summary>
        /// The halves are named with -L and -R so that later checks can tell which half a source
        /// holds.
        /// </summary>
        static AudioClipStereo Stereo(string name) => new AudioClipStereo { L = Clip(name + "-L"), R = Clip(name + "-R") };

        /// <summary>
        /// Stereo and PoolSize are set on a template first, and only the instantiated copy is used.
        /// </summary>
        static AudioChannelPool Pool(bool stereo, int size)
        {
            var template = EngineHost.CreatePrefab("pool");
            var pool = template.AddComponent<AudioChannelPool>();
            pool.Stereo = stereo;
            pool.PoolSize = size;
            return UnityEngine.Object.Instantiate(pool);   // Awake sees Stereo
        }

        [Fact]
        public void AudioChannelPool_RecyclesTheOldestChannel_GuardsStereoAndMono()
        {
            EngineHost.Reset();
            var mono = Pool(false, 3);
            var first = mono.AcquireChannel(Clip("a"), null);
            first.Play();
            first.volume = 0.2f;
            mono.AcquireChannel(Clip("b"), null);
            mono.AcquireChannel(Clip("c"), null);
            var fourth = mono.AcquireChannel(Clip("d"), null);
            // With three channels, the fourth acquire recycles the first and oldest one.
            Assert.Same(first, fourth);
            Assert.Equal(3, mono.Container.childCount);
            // The recycled channel moves to the last child slot, index 2. It is stopped, reset to
            // volume 1 and renamed after its new clip.
            Assert.Same(fourth.transform, mono.Container.GetChild(2));
            Assert.True(!fourth.isPlaying && fourth.volume == 1f && fourth.clip.name == "d" && fourth.name == "channel for d");

            var stereo = Pool(true, 2);
            var s1 = stereo.AcquireChannelStereo(Stereo("a"), null);
            s1.Pan(Side.Left);
            stereo.AcquireChannelStereo(Stereo("b"), null);
            var s3 = stereo.AcquireChannelStereo(Stereo("c"), null);
            Assert.Same(s1, s3);
            // The stereo channel panned left comes back recycled with pan reset to 0 and the new
            // left clip.
            Assert.Equal((0f, "c-L"), (s3.L.panStereo, s3.L.clip.name));
            Assert.Same(s3, stereo.LastChannelUsedStereo);

            // Calling the mono and stereo forms on the wrong kind of pool throws.
            Assert.Throws<Exception>(() => mono.AcquireChannelStereo(Stereo("x"), null));
            Assert.Throws<Exception>(() => stereo.AcquireChannel(Clip("x"), null));
            Assert.Throws<Exception>(() => stereo.ChannelTransition(new AudioTransition()));
            Assert.Throws<Exception>(() => mono.ChannelTransitionStereo(new AudioTransition()));
        }

        [Fact]
        public void ChangeChannelClip_NewClipPlaysAtFullVolume_SameClipOnlyWithDelay_NullClears()
        {
            EngineHost.Reset();
            var source = new GameObject("s").AddComponent<AudioSource>();
            AudioClip a = Clip("a"), b = Clip("b");
            source.volume = 0.3f;
            AudioChannelPool.ChangeChannelClip(source, a);
            // A new clip starts playing at volume 1, whatever the volume was before.
            Assert.True(source.isPlaying && source.volume == 1f);
            EngineHost.Step(0.3f);
            source.volume = 0.5f;
            AudioChannelPool.ChangeChannelClip(source, a);
            // The same clip without a delay is left alone: time stays at 0.3 s and volume at 0.5.
            Assert.Equal((0.3f, 0.5f), (source.time, source.volume), new ApproxPair());
            AudioChannelPool.ChangeChannelClip(source, a, 0.4f);   // a delay restarts even the same clip
            EngineHost.Step(0.2f);
            Assert.Equal(0f, source.time);
            EngineHost.Step(0.4f);
            // After 0.6 s in total minus the 0.4 s delay, about 0.2 s of the clip has played.
            Assert.InRange(source.time, 0.15f, 0.25f);
            AudioChannelPool.ChangeChannelClip(source, null);
            EngineHost.Step(0.1f);
            // A null clip clears the source and stops it.
            Assert.True(source.clip == null && !source.isPlaying);

            var go = new GameObject("stereo");
            new GameObject("L").AddComponent<AudioSource>().transform.SetParent(go.transform);
            new GameObject("R").AddComponent<AudioSource>().transform.SetParent(go.transform);
            // The stereo source is built from a transform whose children L and R each carry an
            // AudioSource.
            var stereo = new AudioSourceStereo(go.transform) { volume = 0.4f };
            AudioChannelPool.ChangeChannelClipStereo(stereo, new AudioClipStereo { L = a, R = b });
            Assert.True(stereo.isPlaying && stereo.R.isPlaying && stereo.volume == 0.4f);   // the stereo form keeps the volume
        }

        sealed class ApproxPair : System.Collections.Generic.IEqualityComparer<(float, float)>
        {
            /// <summary>
            /// Both floats must match within 0.001.
            /// </summary>
            public bool Equals((float, float) x, (float, float) y) => Mathf.Abs(x.Item1 - y.Item1) < 1e-3f && Mathf.Abs(x.Item2 - y.Item2) < 1e-3f;
            /// <summary>
            /// Every pair hashes to 0, so only Equals decides.
            /// </summary>
            public int GetHashCode((float, float) obj) => 0;
        }

        [Fact]
        public void AudioClipStereo_RandomPickNeverRepeatsTheLast()
        {
            EngineHost.Reset();
            // The fixed seed makes the 30 picks repeatable.
            UnityEngine.Random.InitState(3);
            var set = new[] { Stereo("a"), Stereo("b"), Stereo("c") };
            AudioClipStereo last = null;
            var picks = Enumerable.Range(0, 30).Select(_ => AudioClipStereo.RandomSelect(set, ref last)).ToList();
            Assert.Same(picks[29], last);
            // No pick is the same as the one just before it, and by the next check all three clips
            // still appear.
            Assert.All(picks.Zip(picks.Skip(1)), p => Assert.NotSame(p.First, p.Second));
            Assert.Equal(3, picks.Distinct().Count());
            var single = new[] { set[0] };
            // A set of one returns its only clip even when that clip was the last pick, so the
            // no-repeat rule gives way.
            Assert.Same(set[0], AudioClipStereo.RandomSelect(single, ref last));
            Assert.Same(set[0], AudioClipStereo.RandomSelect(single, ref last));
            // An empty set returns null.
            Assert.Null(AudioClipStereo.RandomSelect(new AudioClipStereo[0], ref last));

            var refs = new[] { new AudioClipStereoRef { L = "x-L", R = "x-R" }, new AudioClipStereoRef { L = "y-L", R = "y-R" } };
            AudioClipStereoRef lastRef = refs[0];
            // With two refs and refs[0] as the last, the loads must alternate, refs[1] then
            // refs[0], which is what (i + 1) % 2 gives.
            Assert.All(Enumerable.Range(0, 10), i =>
                Assert.Same(refs[(i + 1) % 2], AudioClipStereo.RandomLoad(refs, ref lastRef).Ref));
        }

        [Theory]
        [InlineData(0.05f, "0.050 km")]
        [InlineData(1.0424f, "1.042 km")]
        [InlineData(2.9996f, "3.000 km")]
        public void Hud_DistanceAsKmAndMetres_RoundingUpToTheNextKm(float distance, string shown)
        {
            InGame("coast");
            App.current.IsGamePaused = true;   // the game holds its distance
            // Distance is written through its property by reflection.
            typeof(Game).GetProperty(nameof(Game.Distance)).SetValue(G, distance);
            // Three decimals are shown, so 1.0424 becomes 1.042 and 2.9996 rounds up to 3.000.
            Run(0.1f);
            Assert.Equal(shown, EngineHost.FindAll<HudUI>().Single().DistanceValue.text);
        }

        /// <summary>
        /// AB is the composite A | B, and All is -1, with every bit set.
        /// </summary>
        [Flags] public enum Mix { None = 0, A = 1, B = 2, AB = 3, C = 4, All = -1 }

        [Theory]
        [InlineData(Mix.AB | Mix.C, false, "AB,C")]
        [InlineData(Mix.AB | Mix.C, true, "A,B,C")]
        [InlineData(Mix.B, false, "B")]
        [InlineData(Mix.None, false, "None")]
        [InlineData(Mix.None, true, "")]
        [InlineData((Mix)9, false, "")]   // a bit with no member
        [InlineData(Mix.All, false, "All")]
        public void EnumExtensions_SplitsFlags(Mix value, bool individual, string flags)
        {
            // GetFlags names the composite AB and not its parts, while GetIndividualFlags gives
            // single bits only. None is named only by GetFlags. A value holding a bit with no
            // member gives an empty result, even with A set, and All gives just "All".
            var split = individual ? value.GetIndividualFlags() : value.GetFlags();
            Assert.Equal(flags, string.Join(",", split));
        }

        sealed class Probe : StoryEvent
        {
            /// <summary>
            /// At stays -1 until the event runs, then holds the time it ran. The Length it returns
            /// is its duration.
            /// </summary>
            public float Length, At = -1f;
            protected override float Execute() { At = Time.time; return Length; }
        }

        [Fact]
        public void StoryManager_EventsTakeTheirDelay_OnlyWaitedOnesHoldTheQueue_SkipDialogEndsTheLine()
        {
            InGame("ending");   // SoundSet with 1 s delay, then the waited dialog "ending" (5 s)
            var story = G.StoryManager;
            int starts = 0, ends = 0;
            story.OnDialogStart += () => starts++;
            story.OnDialogEnd += () => ends++;
            // a waits its 1 s delay and then holds the queue for 2 s. b runs at once but does not
            // hold it for its 5 s. c waits 0.5 s.
            var a = new Probe { Delay = 1f, ShouldWait = true, Length = 2f };
            var b = new Probe { Length = 5f };
            var c = new Probe { Delay = 0.5f };
            foreach (var e in new[] { a, b, c }) story.StoryEvents.Enqueue(e);
            Run(0.8f);
            Assert.False(Heard("ending"));
            // The dialog starts only after the 1 s delay, between 0.8 and 1.3 s.
            Assert.True(Until(() => Heard("ending"), 0.5f));
            Run(1f);
            // a has not run, because the waited dialog still holds the queue.
            Assert.Equal(-1f, a.At);
            var line = story.DialogChannelPool.LastChannelUsed;
            story.SkipDialog();
            float skipped = Time.time;
            story.SkipDialog();
            // Skipping stops the line, and the second skip adds nothing: one start and one end in
            // all.
            Assert.Equal((1, 1), (starts, ends));
            Assert.False(line.isPlaying);
            Assert.True(Until(() => c.At >= 0f, 5f));
            // a runs its 1 s delay after the skip, b follows 2 s after a because a was waited, and
            // c starts 0.5 s after b, since b was not.
            Assert.InRange(a.At - skipped, 1f, 1.15f);
            Assert.InRange(b.At - a.At, 1.95f, 2.1f);
            Assert.InRange(c.At - b.At, 0.45f, 0.6f);
        }
    }
}
