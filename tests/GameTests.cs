/*
 * Drives the game scene the way a player would. Each test reaches a passage through InGame, which
 * leaves cars paused, and spawns cars with CarOn. It holds keys or sets the tilt through
 * EngineHost, then advances the clock in 0.05 s steps with Run or Until. It then checks
 * Game.current, Player.current, the menu screens and the clip names and log lines that Play
 * records. Most timings follow from CarOn's car arriving 5 s after it is generated.
 */
using System.Collections.Generic;
using System.Linq;
using OblaNia.BlindDrive;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using static BlindDrive.Tests.Play;

namespace BlindDrive.Tests
{
    /// <summary>The game scene, loaded from the menu as a chapter button does.</summary>
    public class GameTests
    {
        /// <summary>
        /// Finds the object by its hierarchy path and returns its AudioSource, so a test can read a
        /// looping sound's playback time.
        /// </summary>
        static AudioSource Source(string path) => GameObject.Find(path).GetComponent<AudioSource>();

        [Fact]
        public void Cars_DodgedScores_NotDodgedHits_AndCarsKeepComing()
        {
            InGame("coast");
            // The car arrives 5 s later on the left, and holding Right steers away from it, so it
            // passes and scores instead of hitting.
            CarOn(Side.Left);
            EngineHost.SetKey(KeyCode.RightArrow, true);
            Run(5.2f);
            EngineHost.SetKey(KeyCode.RightArrow, false);
            // Either recording of the pass sound may be picked, but it must be the left-side one.
            Assert.True(Heard("car-pass-1-L") || Heard("car-pass-2-L"));
            Assert.Equal((1, 0), (Game.current.Points, Game.current.Hits));
            Run(0.1f);
            // With no key held, this car arrives 5.2 s from now (3 s + 2.2 s) and hits, while the
            // second car is only 2.2 s into its 5 s approach.
            var hitter = CarOn(Side.Right);
            Run(3f);
            var other = CarOn(Side.Left);
            Run(2.2f);
            Assert.Equal((1, 1), (Game.current.Points, Game.current.Hits));
            Assert.True(Logged("analytics: hit {passage=coast"));
            // The waiting car is gone once the hit lands, while the car that hit still exists.
            Assert.True(other == null && hitter != null);   // the other cars are removed
            Run(1.2f);
            // A further 1.2 s after the hit, the default sound set's second damage loop has
            // started.
            Assert.True(Heard(Player.current.DefaultSoundSet.DamageLoops[1].name));
            // InGame set PauseCars; clearing it lets generation run again once the hit pause is
            // over.
            Game.current.PauseCars = false;
            Run(4f);                                         // after the hit pause, generation goes on
            Assert.True(Game.current.CarContainer.childCount > 0);
        }

        [Fact]
        public void Steering_SoundsRoadPositionShoulder_AndTiltThresholds()
        {
            InGame("coast");
            // The original panel is deactivated while it is cloned, so the copy starts inactive
            // and is given x 50 before it is switched on.
            var steering = EngineHost.FindAll<SteeringUI>().Single().gameObject;   // a copy of its panel rests at x 50
            steering.SetActive(false);
            var panel = (RectTransform)Object.Instantiate(steering).transform;
            steering.SetActive(true);
            panel.anchoredPosition = new Vector2(50f, 0f);
            panel.gameObject.SetActive(true);
            EngineHost.SetKey(KeyCode.LeftArrow, true);
            Run(0.1f);
            // One 0.1 s step after the key goes down is enough for the steer side, the wheel sound
            // and the left skid.
            Assert.Equal(Side.Left, Player.current.SteerSide);
            Assert.True(Heard("wheel-turn") && Heard("tires-skid-L"));
            Run(2.5f);
            // Held for 2.6 s in total, the car drifts past -0.5 and onto the left shoulder, which
            // plays its rumble.
            Assert.True(Player.current.RoadPosition < -0.5f);
            Assert.True(Heard("shoulder-rumble-L"));
            EngineHost.SetKey(KeyCode.LeftArrow, false);
            Run(0.1f);
            // 50 minus 30 gives 20; the 15 to 25 range allows for the return having just begun.
            Assert.InRange(panel.anchoredPosition.x, 15f, 25f);   // 30 to the left, still there as the return begins
            Run(1.4f);
            // Within 1.5 s of release the wheel returns to centre and the road position comes back
            // near zero.
            Assert.Equal(Side.Center, Player.current.SteerSide);
            Assert.True(Heard("wheel-return") && Mathf.Abs(Player.current.RoadPosition) < 0.2f);

            // The tilt readings check the two thresholds. 0.6 passes In and steers right. 0.2 lies
            // between them and keeps the side already held. 0.1 drops below Out and returns to
            // centre.
            App.current.Controls.Controller = ControllerType.Tilt;
            EngineHost.Acceleration = new Vector3(0.6f, 0, 0);
            Run(0.1f);
            Assert.Equal(Side.Right, Player.current.SteerSide);
            EngineHost.Acceleration = new Vector3(0.2f, 0, 0);   // below In, above Out: still held
            Run(0.1f);
            Assert.Equal(Side.Right, Player.current.SteerSide);
            EngineHost.Acceleration = new Vector3(0.1f, 0, 0);
            Run(0.1f);
            Assert.Equal(Side.Center, Player.current.SteerSide);
        }

        [Fact]
        public void StoryEvents_SoundSetDialogSkipAndWait()
        {
            // The start passage sets the default sound set and opens with a welcome line while the
            // skip button shows.
            InGame("start");
            Run(0.2f);
            Assert.Equal("default", Player.current.CurrentSoundSet.Name);
            Assert.True(Heard("welcome") && Active(Menu.InGame_SkipButton));
            var line = Game.current.StoryManager.DialogChannelPool.LastChannelUsed;
            Assert.True(line.isPlaying);
            // S skips the line: its channel stops and the skip button hides at once.
            Press(KeyCode.S);
            Assert.False(line.isPlaying || Active(Menu.InGame_SkipButton));
            // The next event waits 10 s from the skip; the 9.8 to 10.4 window allows for the 0.05
            // s step size.
            float skipped = Time.time;
            Assert.True(Until(() => Heard("dirt-ambience-in"), 12));   // after the 10 s wait
            Assert.InRange(Time.time - skipped, 9.8f, 10.4f);
        }

        [Theory]
        [InlineData("dirt", "dirt-ambience-in", "dirt", "dirt-ambience-out")]
        [InlineData("mixer", null, "open road", null)]
        [InlineData("music", "radio-song-", "radio", "radio-off-sting")]
        [InlineData("rain", "rain-in", "rain", "rain-out")]
        [InlineData("sea", "sea-ambience-in", "sea", "sea-ambience-out")]
        [InlineData("town", "town-ambience", "town", null)]
        [InlineData("tunnel", "tunnel-in", "tunnel", "tunnel-out")]
        [InlineData("window", "window-up", "window open", "window-down")]
        public void Zones_EnterContinueExit(string zone, string enterSound, string snapshot, string exitSound)
        {
            // The zone is entered directly here, before the passage's own first zone would come.
            InGame("start");   // its first zone comes 16 s in
            var game = Game.current;
            // ZoneEnter returns a value above zero and makes the named zone current.
            Assert.True(game.ZoneEnter(zone) > 0f);
            Assert.Equal(zone, game.CurrentZone.name);
            // StartsWith matches sounds picked from a numbered set, such as the music zone's radio
            // songs; a null sound skips the check.
            if (enterSound != null) Assert.Contains(Sounds, s => s.StartsWith(enterSound));
            // The mixer snapshot changes over time, so the test waits 1.5 s before reading it.
            Run(1.5f);
            Assert.Equal(snapshot, game.Mixer.snapshot.name);
            // Clearing the record ensures the exit sound comes from ZoneExit and not from the
            // enter.
            Sounds.Clear();
            game.ZoneExit();
            Assert.Null(game.CurrentZone);
            if (exitSound != null) Assert.True(Heard(exitSound));
            Run(1.5f);
            Assert.Equal("default", game.Mixer.snapshot.name);
            // ZoneContinue applies the snapshot at once, with no 1.5 s wait.
            game.ZoneContinue(zone);
            Assert.Equal(snapshot, game.Mixer.snapshot.name);

            // After a crash, exited and entered again at once: the zone sounds as it did, at its own volume.
            List<AudioSource> Playing() => game.CurrentZone.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).ToList();
            // The sources playing after 1.5 s, all audible, form the baseline for the crash case.
            Run(1.5f);
            var steady = Playing();
            Assert.All(steady, a => Assert.True(a.volume > 0f, a.clip.name));
            // A crash, then an exit and an immediate re-enter, must after 5 s leave as many
            // audible sources as the baseline.
            game.CurrentZone.Crash();
            Run(1.5f);
            game.ZoneExit();
            game.ZoneEnter(zone);
            Run(5f);
            Assert.Equal(steady.Count, Playing().Count(a => a.volume > 0f));
        }

        [Fact]
        public void Checkpoint_AnimatesDashboard_Savepoint_EnablesResume_VisitsRecorded()
        {
            // Entering town through chapter select puts the dashboard in its checkpoint state and
            // stores town as the checkpoint.
            InGame("town");
            var dashboard = App.current.layoutDashboard.GetComponent<Animator>();
            Assert.True(dashboard.GetCurrentAnimatorStateInfo(0).IsName("checkpoint"));
            Assert.Equal("town", PlayerPrefs.GetString("story-checkpoint"));
            Assert.False(StoryManager.HasContinuePoint(StoryContinueType.Savepoint));
            // Driving on reaches coast within 30 s, which stores a savepoint but leaves the
            // checkpoint at town.
            Assert.True(Until(() => Level == "coast", 30));
            Assert.True(StoryManager.HasContinuePoint(StoryContinueType.Savepoint));
            Assert.Equal("coast", PlayerPrefs.GetString("story-savepoint"));
            Assert.Equal("town", PlayerPrefs.GetString("story-checkpoint"));
            // Both passages driven through count as visited; tunnel was never reached.
            Assert.True(StoryManager.HasEverVisited("town") && StoryManager.HasEverVisited("coast"));
            Assert.False(StoryManager.HasEverVisited("tunnel"));
        }

        [Fact]
        public void TutorialOverlay_ShownOppositeTheCar_FadesWhenDone()
        {
            // The overlay for a right-side car appears on the left between 1.5 s and 2.5 s after
            // the car is generated.
            InGame("start");
            CarOn(Side.Right);
            Run(1.5f);
            Assert.False(Active(Menu.InGame_TutorialOverlayLeft));
            Run(1f);
            Assert.True(Active(Menu.InGame_TutorialOverlayLeft) && !Active(Menu.InGame_TutorialOverlayRight));
            Assert.Equal("hold the arrow key away from the car",
                Menu.InGame_TutorialOverlayLeft.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            // Holding Left, away from the car, keeps the overlay up at 4.7 s. By 5.5 s the car has
            // passed, the overlay is gone and one point is scored.
            EngineHost.SetKey(KeyCode.LeftArrow, true);
            Run(2.2f);
            Assert.True(Active(Menu.InGame_TutorialOverlayLeft));
            Run(0.8f);
            Assert.False(Active(Menu.InGame_TutorialOverlayLeft));
            Assert.Equal(1, Game.current.Points);
        }

        [Fact]
        public void Pause_StopsGameTimeAndSounds_Resume_ExitKeepsBestScores()
        {
            // Pausing sets the pause menu passage, zero time scale and a paused listener, yet the
            // pause sound still plays on the UI source.
            InGame("coast");
            Run(4f);   // past the engine's start transition
            Press(KeyCode.P);
            Assert.Equal("pause menu", Passage);
            Assert.True(App.current.IsGamePaused && Time.timeScale == 0f && AudioListener.pause);
            Assert.True(Heard("ui-pause") && Menu.UiAudio.isPlaying);
            var engine = Source("player/sfx/sfxEngineLoop");
            // The distance and the engine loop's time are snapshotted, must stay frozen for 1 s,
            // and must move again after resuming.
            float distance = Game.current.Distance, engineTime = engine.time;
            Run(1f);
            Assert.Equal((distance, engineTime), (Game.current.Distance, engine.time));
            Press(KeyCode.P);
            Assert.Equal("ingame", Passage);
            Assert.Equal(1f, Time.timeScale);
            Run(0.5f);
            Assert.True(Game.current.Distance > distance && engine.time != engineTime);
            // The exit link from the pause menu unloads the game scene, clears Game.current, lifts
            // the pause and keeps a best distance above the snapshot.
            Press(KeyCode.P);
            Link("exit game");
            To("title", 2);
            Run(0.5f);
            Assert.True(Game.current == null && !SceneManager.GetSceneByName("game").isLoaded);
            Assert.False(App.current.IsGamePaused);
            Assert.True(App.current.BestDistance > distance);
        }

        [Fact]
        public void ThreeHitsCrash_CrashScreenAfterDelay_RetryAtCheckpoint()
        {
            // Two left cars with no key held hit 5.2 s apart. The third is checked at 4.6 s, 18 s
            // into the passage, while the music zone still plays.
            InGame("town");
            Run(3f);
            for (int i = 0; i < 2; i++) { CarOn(Side.Left); Run(5.2f); }
            CarOn(Side.Left);
            Run(4.6f);
            var radio = Game.current.CurrentZone.GetComponent<AudioSource>();   // the music zone, 18 s in
            Assert.True(radio.isPlaying);
            // The third hit at 5 s crashes the game and stops the zone's audio.
            Run(0.6f);
            Assert.Equal("crash", Passage);
            Assert.Equal(GameState.Crashed, Game.current.GameState);
            Assert.False(radio.isPlaying);   // the crash stops the zone
            Assert.True(Heard("crash"));
            // The crash screen stays hidden at 2.4 s and shows by 3.3 s, offering Continue but not
            // End.
            Run(2.4f);
            Assert.False(Active(Menu.Crash_Rect));
            Run(0.9f);
            Assert.True(Active(Menu.Crash_Rect) && Active(Menu.Crash_ButtonContinue) && !Active(Menu.Crash_ButtonEnd));
            // Distance is formatted to three decimals in km; points show as "0".
            Assert.Equal(string.Format("{0:0.000} km", Game.current.Distance), Menu.Crash_DistanceValue.text);
            Assert.Equal("0", Menu.Crash_PointsValue.text);
            Assert.Contains(Log, l => l.StartsWith("analytics: gameOver {passage=town, totalHits=3"));
            Run(0.1f);
            // Return on Continue reloads town with the hit count reset, while the level's total
            // keeps all three hits.
            Press(KeyCode.Return);
            To("ingame", 1);
            Assert.True(Until(() => Game.current != null && Game.current.GameState == GameState.Driving && Level == "town"));
            Assert.Equal((0, 3), (Game.current.Hits, App.current.LevelTotalHits));
        }

        [Fact]
        public void Ending_PassageWithoutLink_EndgameCreditsWithoutBackThenTitle()
        {
            // The ending passage has no link and moves on to endgame by itself within 8 s, as a
            // win rather than a crash.
            InGame("ending");
            To("endgame", 8);
            Assert.False(Game.current.GameOverCrash);
            Assert.Equal("You made it.", Game.current.GameOverTextTemplate);
            Run(3.5f);
            Assert.True(Active(Menu.Crash_ButtonEnd) && !Active(Menu.Crash_ButtonContinue));
            // Return on End leads to credits with no Back button, and credits pass on to the title
            // by themselves.
            Press(KeyCode.Return);
            To("credits", 1);
            Run(0.5f);
            Assert.False(Active(Menu.Credits_ButtonBack));
            To("title", 12);
        }

        [Fact]
        public void Hud_PointsDistanceLives_Dashboard_EffectsResetAtEnd()
        {
            InGame("coast");
            var hud = EngineHost.FindAll<HudUI>().Single();
            Run(2f);
            Game.current.RegisterPoints(2);
            Game.current.RegisterHit(null, Side.Left);
            // The pause is held for one 0.1 s run, so the HUD refreshes from a frozen game before
            // its text is read.
            App.current.IsGamePaused = true;   // the HUD shows the frozen game
            Run(0.1f);
            App.current.IsGamePaused = false;
            Assert.Equal("2 points", hud.PointsValue.text);
            float d = Game.current.Distance;
            // The distance shows in km as "0." plus metres padded to three digits, for example
            // 0.045 gives "0.045 km"; this assumes under 1 km after 2 s.
            Assert.Equal($"0.{Mathf.RoundToInt(d * 1000):000} km", hud.DistanceValue.text);
            // One hit empties the first of the three life images.
            Assert.Equal(new[] { "life-empty", "life-full", "life-full" },
                hud.LifeContainer.GetComponentsInChildren<Image>().Select(i => i.sprite.name));
            var dash = App.current.layoutDashboard;
            Assert.Equal((int)GameState.Hit, dash.GetComponent<Animator>().GetInteger("GameState"));
            var screen = dash.Find("screen").GetComponent<RectTransform>();
            var lanes = dash.Find("lanes/elements");
            // Steering right for 1.5 s slides the dashboard screen past x 20, shows lane element
            // 4, fades element 0 and leaves element 5 inactive.
            EngineHost.SetKey(KeyCode.RightArrow, true);
            Run(1.5f);
            Assert.True(screen.anchoredPosition.x > 20f);
            float Alpha(int i) => lanes.GetChild(i).GetComponent<Image>().color.a;
            Assert.True(Alpha(4) > 0.9f && Alpha(0) < 0.1f && !lanes.GetChild(5).gameObject.activeSelf);
            // The effect is switched on by hand, and leaving the game must switch it off.
            var vignette = App.current.camDashboard.GetComponent<VignetteAndChromaticAberration>();
            vignette.enabled = true;
            Press(KeyCode.P);
            Link("exit game");
            Run(0.5f);
            Assert.False(vignette.enabled);
        }

        [Fact]
        public void GameCalls_WavesCutsceneNextPrefabGenerate()
        {
            InGame("start");
            var game = Game.current;
            game.GodMode = true;
            int ended = 0;
            game.OnWaveEnded += () => ended++;
            // The busy wave replaces the car settings and car groups; WaveForceEnd then ends it
            // without raising OnWaveEnded.
            game.WaveStart("wave-busy");
            Run(0.1f);
            Assert.Equal((4f, 2f, -1f), (game.CarBufferTime, game.HitPauseTime, game.CarFreqModifier));
            Assert.NotSame(game.DefaultCarGroups, game.CarGroups);
            game.WaveForceEnd();
            Run(1f);
            Assert.Equal(0, ended);
            game.PauseCars = false;
            // The calm wave has not ended by 29 s and ends within 12 s more. Ending clears and
            // pauses the cars, restores the default groups and raises the event once.
            game.WaveStart("wave-calm");
            Run(29f);
            Assert.Equal(0, ended);
            Assert.True(Until(() => ended > 0, 12));
            Assert.True(game.PauseCars && game.CarContainer.childCount == 0);
            Assert.Same(game.DefaultCarGroups, game.CarGroups);
            Run(1f);
            Assert.Equal(1, ended);

            game.CutsceneEnter();
            Assert.Equal(GameState.Cutscene, game.GameState);
            game.CutsceneExit();
            Assert.Equal(GameState.Driving, game.GameState);

            var bike = Prefab(1);
            game.CarApproachTime = new Vector2(2.8f, 5f);   // the motorbike is too fast for it
            // The forced prefab is used for the next GenerateCar only. With only the motorbike
            // allowed on the left, the set approach time yields no car.
            game.SetNextCarPrefab(bike);
            Assert.Same(bike, game.GenerateCar().Prefab);
            Assert.NotSame(bike, game.GenerateCar().Prefab);
            Assert.Null(game.GenerateCar(new[] { bike }, Side.Left));
            // Without a side, the generated car is placed left or right.
            var car = game.GenerateCar(Prefab());
            Assert.True(car.Side == Side.Left || car.Side == Side.Right);
        }
    }
}
