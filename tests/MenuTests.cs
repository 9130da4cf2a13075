/*
 * Walks the menu screens of the app scene from a fresh start. Prefs passed to Start or MainMenu
 * choose between a first run (sound check, controller choice) and a later one. The tests move
 * through the story passages with keys, links and button clicks, then check the screen text,
 * prefs, analytics log lines and the quit request.
 */
using System.Linq;
using OblaNia.BlindDrive;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static BlindDrive.Tests.Play;

namespace BlindDrive.Tests
{
    /// <summary>The menus, through the app scene's story and screens.</summary>
    public class MenuTests
    {
        static MenuMain Main => Menu.MainMenu;
        /// <summary>
        /// Reads text line n of the sound-check screen.
        /// </summary>
        static string Line(int n) => Main.Soundcheck_Rect.Find("text/line" + n).GetComponent<TextMeshProUGUI>().text;

        [Theory]
        [InlineData(false, "soundcheck-intro")]
        [InlineData(true, "title")]
        public void Start_FirstRunGoesToSoundCheck_LaterRunToTitle(bool done, string first)
        {
            // Without done-soundcheck the first screen is the sound check, otherwise the title;
            // both scenes stay loaded.
            Start(done ? new[] { "done-soundcheck" } : new string[0]);
            To(first, 1);
            Assert.True(SceneManager.GetSceneByName("app").isLoaded && SceneManager.GetSceneByName("menu").isLoaded);
        }

        [Theory]
        [InlineData(KeyCode.LeftArrow, "soundcheck-correct", "soundcheck-yes", "title")]
        [InlineData(KeyCode.RightArrow, "soundcheck-wrong", "soundcheck-no", "soundcheck-test")]
        public void SoundCheck_AnswerPlaysReactionAndAutoContinues(KeyCode key, string sound, string result, string next)
        {
            // "headphones" sets the headset as detected, which the intro's analytics line reports.
            Start("headphones");
            Run(0.2f);
            Assert.Equal("Let's do a quick headphones test.", Line(1));
            Assert.Contains("analytics: soundcheck {detected=True, screen=soundcheck-intro}", Log);
            Press(KeyCode.Return);
            To("soundcheck-test", 1);
            Assert.True(Heard("fly-loop") && Main.Soundcheck_ChannelFlyLoop.isPlaying);
            // Left is the correct answer and leads to the title; right is wrong and leads back to
            // the test.
            Press(key);
            Assert.True(Heard(sound));
            To(result, 1);
            Run(3.5f);
            Assert.Equal(result, Passage);   // `continue = 4` waits 4 s
            To(next, 3);
            // The done-soundcheck pref is stored only after a correct answer.
            Assert.Equal(next == "title", PlayerPrefs.HasKey("done-soundcheck"));
        }

        [Fact]
        public void Title_SwitchesToIdle_ShowsTextLate_ContinuesAfterThreeSeconds_CancelQuits()
        {
            Start("done-soundcheck");
            To("title");
            // The title switches to the idle sound set and shows its text after about 1.2 s.
            Assert.Equal("idle", Player.current.CurrentSoundSet.Name);
            Assert.False(Main.Title_Text.activeInHierarchy);
            Run(1.2f);
            Assert.True(Main.Title_Text.activeInHierarchy);
            Run(2.5f);
            Assert.True(Heard(Player.current.CurrentSoundSet.EngineLoop.name));
            Assert.Equal("title", Passage);
            // The title moves on to the main menu by itself, where Escape requests quit.
            To("main menu", 1);
            Run(0.1f);
            Press(KeyCode.Escape);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void MainMenu_ShowsBestScores_ResumeOnlyWithSavepoint_QuitFadesOut()
        {
            Start("done-soundcheck");
            // The best scores are set after Start but before the main menu is entered, where they
            // are read.
            PlayerPrefs.SetInt("best-points", 12);
            PlayerPrefs.SetFloat("best-distance", 2.5f);
            Press(KeyCode.Return);
            To("main menu");
            Run(0.1f);
            Assert.Equal("best: 12 points", Main.MainMenu_BestPointsField.text);
            Assert.Equal("best: 2.5 km", Main.MainMenu_BestDistanceField.text);
            Assert.False(Active(Main.MainMenu_ButtonResume));
            // The savepoint set while on the menu shows Resume only after the main menu is entered
            // again through options and back.
            PlayerPrefs.SetString("story-savepoint", "coast");
            Link("options");
            Link("back");
            To("main menu", 1);
            Run(0.1f);
            Assert.True(Active(Main.MainMenu_ButtonResume));
            Link("quit");
            // Quit waits for the fade, so the request comes only after about 1 s.
            Assert.False(EngineHost.QuitRequested);
            Run(1.1f);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void ControllerScreen_ChoiceSetsControllerAndStartsGame()
        {
            Start("done-soundcheck");
            Press(KeyCode.Return);
            To("main menu");
            // Without done-controller, a new game goes through the controller screen first.
            Link("newgame");
            To("controller");
            Run(0.1f);
            var choices = Main.Controller_ChoiceArea.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "arrow keys", "tilt the device" },
                choices.Select(b => b.transform.Find("active-text").GetComponent<TextMeshProUGUI>().text));
            // Picking tilt sets the controller, stores done-controller, logs the choice and starts
            // the game.
            choices[1].onClick.Invoke();
            Assert.Equal(ControllerType.Tilt, App.current.Controls.Controller);
            Assert.True(PlayerPrefs.HasKey("done-controller"));
            Assert.Contains("analytics: controller {type=Tilt, source=start}", Log);
            To("ingame", 3);
        }

        // Caught the links gathered while the chapter screen was still inactive (IndexOutOfRange, fixed in de33521).
        [Fact]
        public void ChapterSelect_LockedUntilVisited_CheatUnlocks_ChoiceStartsThere()
        {
            MainMenu();
            Link("chapters");
            // Opening the chapters screen must log no exception.
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
            var links = Main.Chapters_Rect.GetComponentsInChildren<ChapterLink>();
            string Text(int i) => links[i].GetComponentInChildren<TextMeshProUGUI>().text;
            Assert.Equal(" 1. THE TUTORIAL", Text(0));
            Assert.Equal(" 2. ???", Text(1));
            // Unvisited chapters show "???" and cannot be pressed; ten cheat taps unlock them.
            Assert.False(links[1].Button.interactable);
            for (int i = 0; i < 10; i++) Main.Chapters_CheatButton.onClick.Invoke();
            Assert.Equal(" 2. TOWN", Text(1));
            links[1].Button.onClick.Invoke();
            To("ingame", 3);
            Assert.True(Until(() => Game.current != null && Level == "town"));
        }

        [Fact]
        public void Options_ControlsCycle_VibrateToggles_FestivalTaps_BackToMainMenu()
        {
            MainMenu();
            Link("options");
            Assert.True(Active(Menu.Options_Rect) && Active(Menu.Options_SoundcheckButton) && Active(Menu.Options_CreditsButton));
            Assert.Equal("arrow keys", Menu.Options_controllerText.text);
            // The controls button has the focus, so Return cycles it from arrow keys to tilt.
            Press(KeyCode.Return);   // the focused controls button
            Assert.Equal(ControllerType.Tilt, App.current.Controls.Controller);
            Assert.Equal("tilt", Menu.Options_controllerText.text);
            // The first vibrate link turns vibration off, logging nothing; the second turns it on
            // and logs a line starting with "vibrate".
            Link("vibrate");
            Assert.Equal("off", Menu.Options_vibrateValue.text);
            Assert.False(Logged("vibrate"));
            Link("vibrate");
            Assert.Equal("on", Menu.Options_vibrateValue.text);
            Assert.True(Logged("vibrate"));
            for (int i = 0; i < 10; i++) Menu.Options_FestivalButton.onClick.Invoke();
            Assert.True(Menu.FestivalMode);
            Assert.Equal("festival mode ON", Menu.Options_FestivalText.text);
            // Escape returns to the main menu, and the controller change is logged as made from
            // the main menu.
            Press(KeyCode.Escape);
            To("main menu", 1);
            Assert.Contains("analytics: controller {type=Tilt, source=main menu}", Log);
        }

        [Fact]
        public void Credits_SlidesAdvanceByTimeAndSubmit_ThenBackToOptions()
        {
            MainMenu();
            Link("options");
            Link("credits");
            Run(1f);
            var slides = Menu.Credits_SlidesContainer;
            bool Shown(int i) => slides.GetChild(i).gameObject.activeSelf;
            Assert.True(Shown(0) && !Shown(1) && Active(Menu.Credits_ButtonBack));
            // Slides advance by themselves after a few seconds, and Return skips to the next;
            // after the last one the screen returns to options.
            Run(3f);
            Assert.True(!Shown(0) && Shown(1));
            Press(KeyCode.Return);
            Run(0.7f);
            Assert.True(Shown(2));
            To("options", 4);
        }

        [Fact]
        public void StartGame_WaitsThenLoadsGameAndUnloadsMenu_PauseButtonFadesIn()
        {
            MainMenu();
            Link("newgame");
            Assert.Equal("startgame", Passage);
            // After 1.2 s on startgame, the game is not yet loaded.
            Run(1.2f);
            Assert.True(Game.current == null);
            To("ingame", 1);
            Run(0.1f);
            Assert.True(Game.current != null);
            Assert.Equal("start", Level);
            // Once in game, the menu scene is unloaded and the pause button starts invisible,
            // fully shown by 4.2 s.
            Assert.False(SceneManager.GetSceneByName("menu").isLoaded);
            Assert.True(Active(Menu.InGame_Rect));
            Assert.Equal(0f, Menu.InGame_PauseButton.alpha);
            Run(4.2f);
            Assert.Equal(1f, Menu.InGame_PauseButton.alpha);
        }
    }
}
