/*
 * Runs the front-end menu screens from a Cradle story. Each private method carries StoryCue
 * attributes naming passages such as splash, title, soundcheck, main menu, controller and choose
 * chapter, plus a cue type, and the story calls it when that passage is entered, updated each
 * frame, done or exited. Awake registers this object as an extra cue target, hides every screen
 * rect and fades the menu canvas groups in; enter cues then show their rect and exit cues hide it.
 * Update cues turn input into story links through the shared MenuShared, and start-game choices
 * are stored on it before the story moves on. Timelines kept in fields drive fades and
 * auto-continue timers so exit cues can stop them, and two PlayerPrefs keys record finished setup
 * screens and are copied into story variables.
 */
using System;
using System.Collections;
using Cradle;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
    /// <summary>
    /// Backend code handling the MenuMain screen.
    /// This code is called in response to storyline events that take place on the MenuMain screen.
    /// </summary>
    public class MenuMain : MonoBehaviour
    {
        /// <summary>
        /// Faded together with MenuForeground by the MenuFx methods and switched off with it by
        /// MenuFx_Toggle.
        /// </summary>
        public CanvasGroup MenuBackground;
        public CanvasGroup MenuForeground;
        /// <summary>
        /// Behaviours enabled and disabled alongside the two canvas groups in MenuFx_Toggle.
        /// </summary>
        public MonoBehaviour[] MenuEffects;
        private void Awake()
        {
            // Menu UI renders through the app's menu camera rather than the default one.
            GetComponent<Canvas>().worldCamera = App.current.camMenu;
            Menu.MainMenu = this;
            // Makes the story look for StoryCue methods on this object, so every cue in this class
            // is reached; the cue cache is then cleared so it is rebuilt with this object
            // included.
            Twine.AdditionalCues = new GameObject[] { this.gameObject };
            Twine.CuesClear();
            // Only the presence of the key matters, not its stored value; the key is written in
            // Title_Enter once the title is reached.
            Twine.Vars.doneSoundcheck = PlayerPrefs.HasKey(Pref_DoneSoundcheck);
            // All screens start hidden, and each passage's Enter cue reveals its own rect.
            Splash_Rect.gameObject.SetActive(false);
            Soundcheck_Rect.gameObject.SetActive(false);
            Title_Rect.gameObject.SetActive(false);
            Chapters_Rect.gameObject.SetActive(false);
            MainMenu_Rect.gameObject.SetActive(false);
            Controller_Rect.gameObject.SetActive(false);
            // Starts from alpha 0 and fades both canvas groups to full over 0.3 seconds.
            MenuFx_FadeIn(0.3f);
        }
        #region MenuFX
        const string Pref_DoneSoundcheck = "done-soundcheck";
        const string Pref_DoneController = "done-controller";
        /// <summary>
        /// Shared by fade-in and fade-out, so starting either one stops a fade still running.
        /// </summary>
        private Timeline _menuFxFade;
        #endregion
        #region Generic
        /// <summary>
        /// Both properties read through App.current on every access rather than caching the menu.
        /// </summary>
        public BlindDriveMenu Twine { get { return App.current.Menu.Twine; } }
        private MenuShared Menu { get { return App.current.Menu; } }
        public void DoLink(string link) { Menu.DoLink(link); }
        /// <summary>
        /// Returns a coroutine a caller can yield on; with time 0 or less the groups jump straight
        /// to alpha 1 and no new timeline is made.
        /// </summary>
        private Coroutine MenuFx_FadeIn(float time)
        {
            if (_menuFxFade != null) { _menuFxFade.Stop(); }
            MenuFx_Toggle(true);
            if (time > 0)
            {
                MenuBackground.alpha = 0;
                MenuForeground.alpha = 0;
                _menuFxFade = this.Timeline()
                    .Tween(time, s =>
                    {
                        // s.Time is used as the fade progress, so at the end of the tween both
                        // groups sit at alpha 1.
                        MenuBackground.alpha = s.Time;
                        MenuForeground.alpha = s.Time;
                    })
                    .Play();
            }
            else { MenuBackground.alpha = 1; MenuForeground.alpha = 1; }
            // Null only if no fade timeline has ever been created on this object.
            return _menuFxFade == null ? null : _menuFxFade.Coroutine;
        }
        /// <summary>
        /// Mirror of MenuFx_FadeIn, except the objects are switched off only after the tween ends,
        /// so the fade stays visible while it runs.
        /// </summary>
        private Coroutine MenuFx_FadeOut(float time)
        {
            if (_menuFxFade != null) { _menuFxFade.Stop(); }
            if (time > 0)
            {
                _menuFxFade = this.Timeline()
                    .Tween(time, s =>
                    {
                        MenuBackground.alpha = 1f - s.Time;
                        MenuForeground.alpha = 1f - s.Time;
                    })
                    .Wait().Do(s =>
                    {
                        // Runs after the tween, leaving the groups at alpha 0 and then
                        // deactivating them.
                        MenuFx_Toggle(false);
                    })
                    .Play();
            }
            else { MenuFx_Toggle(false); }
            return _menuFxFade == null ? null : _menuFxFade.Coroutine;
        }
        private void MenuFx_Toggle(bool active)
        {
            //Yellow Methodology, Inactive UI objects can not have material properties updated
            // MenuFx Objects are not required while game is loaded.
            if (MenuBackground == null || MenuForeground == null) { return; }
            // Skipped entirely when either canvas group reference is gone, so MenuEffects is left
            // as it was in that case.
            MenuBackground.gameObject.SetActive(active);
            MenuForeground.gameObject.SetActive(active);
            for (int i = 0; i < MenuEffects.Length; i++) { MenuEffects[i].enabled = active; }
        }
        /// <summary>
        /// Shared by the splash, title and main menu passages: pressing menu cancel on any of them
        /// quits the application straight away, without the fade used by Main_Link_Quit.
        /// </summary>
        [StoryCue("splash", CueType.Update)]
        [StoryCue("title", CueType.Update)]
        [StoryCue("main menu", CueType.Update)]
        private void Input_Quit()
        {
            if (App.current.Controls.MenuCancel.WasPressed) { Application.Quit(); }
        }
        #endregion
        #region Splash
        /// <summary>
        /// Splash has only show and hide cues; moving on from it is left to the story and to the
        /// shared update cue above.
        /// </summary>
        [StoryCue("splash", CueType.Enter)]
        private void Splash_Enter()
        {
            Splash_Rect.gameObject.SetActive(true);
        }
        [StoryCue("splash", CueType.Exit)]
        private void Splash_Exit()
        {
            Splash_Rect.gameObject.SetActive(false);
        }
        #endregion
        #region Title
        public RectTransform Splash_Rect;
        public RectTransform Title_Rect;
        public GameObject Title_Text;
        /// <summary>
        /// Seconds before the title text appears; the auto-continue then fires 3 seconds after
        /// that, so with the default 1.25 the title lasts about 4.25 seconds unless skipped.
        /// </summary>
        public float Title_StartDelay = 1.25f;
        /// <summary>
        /// Kept so Title_Exit can cancel the pending auto-continue when the player leaves the title
        /// early.
        /// </summary>
        private Timeline title_autoContinue;
        [StoryCue("title", CueType.Enter)]
        private IEnumerator Title_Enter()
        {
            //Peforming tasks that are closely related to the start of a game
            Coroutine unloading = App.current.GameUnload();
            // Waits for the game to finish unloading before touching the title, but only when
            // GameUnload hands back a coroutine.
            if (unloading != null) { yield return unloading; }
            //Acknowledged Soundcheck Completed
            PlayerPrefs.SetString(Pref_DoneSoundcheck, "true");
            PlayerPrefs.Save();
            // Start Title
            Title_Text.SetActive(false);
            Title_Rect.gameObject.SetActive(true);
            // Snaps the menu effects to full only when no fade is running, so a fade still in
            // progress, such as the one from Awake, is not cut short.
            if (_menuFxFade == null || _menuFxFade.IsEnded)
            { MenuFx_FadeIn(0); }
            // The player is reset and set to the idle soundset before the title appears.
            Player.current.Reset();
            Player.current.SwitchSoundset("idle", true, true);
            // Hides the text, waits Title_StartDelay, shows it, waits 3 more seconds, then follows
            // "continue" on its own.
            title_autoContinue = this.Timeline()
                            .Hold(Title_StartDelay)
                            .Do(s => Title_Text.SetActive(true))
                            .Hold(3f).Do(s => Menu.DoLink("continue"))
                            .Play();
        }
        [StoryCue("title", CueType.Update)]
        private void Title_Update()
        {
            // Lets the player skip the remaining wait; the pending timeline is stopped in
            // Title_Exit so it cannot follow the link a second time.
            if (App.current.Controls.MenuSubmit.WasPressed) { Menu.DoLink("continue"); }
        }
        [StoryCue("title", CueType.Exit)]
        private void Title_Exit()
        {
            if(title_autoContinue != null)
            { title_autoContinue.Stop(); }
            Title_Rect.gameObject.SetActive(false);
        }
        #endregion
        #region Soundcheck
        public RectTransform Soundcheck_Rect;
        public Button Soundcheck_ButtonSkip;
        public Button Soundcheck_ButtonContinue;
        public AudioSource Soundcheck_ChannelFlyLoop;
        public AudioSource Soundcheck_ChannelReaction;
        public AudioClip Soundcheck_SfxCorrect;
        public AudioClip Soundcheck_SfxWrong;

        /// <summary>
        /// Runs on entering every soundcheck passage, so the headset result in the story variable
        /// is refreshed for each screen.
        /// </summary>
        [StoryCue("soundcheck-intro", CueType.Enter)]
        [StoryCue("soundcheck-test", CueType.Enter)]
        [StoryCue("soundcheck-yes", CueType.Enter)]
        [StoryCue("soundcheck-no", CueType.Enter)]
        [StoryCue("soundcheck-skip", CueType.Enter)]
        private void Soundcheck_Detect()
        {
            Twine.Vars.detection = DetectHeadset.Detect();
            // The event is sent only when the soundcheck was not entered from options; its screen
            // parameter is the current passage name.
            if (Twine.Vars.soundcheckEntry != "options")
            { Events.Soundcheck.Param("detected", (bool)Twine.Vars.detection).Param("screen", Twine.CurrentPassageName).Send(); }
        }
        [StoryCue("soundcheck-intro", CueType.Update)]
        [StoryCue("soundcheck-test", CueType.Update)]
        [StoryCue("soundcheck-yes", CueType.Update)]
        [StoryCue("soundcheck-no", CueType.Update)]
        [StoryCue("soundcheck-skip", CueType.Update)]
        private void Soundcheck_Update()
        {
            // Input is ignored unless the story is idle, so presses during a passage change cannot
            // trigger a second link.
            if (Twine.State != StoryState.Idle) { return; }
            if (Twine.HasLink("skip"))
            {
                // Skip handling applies only while the current passage offers a "skip" link; menu
                // cancel then follows it.
                Menu.ButtonDefaultTest(Soundcheck_ButtonSkip);
                if (App.current.Controls.MenuCancel.WasPressed)
                { Menu.DoLink("skip"); }
            }
            // Submit follows "continue" only when the menu reports no selected button.
            if (Twine.HasLink("continue") && App.current.Controls.MenuSubmit.WasPressed && Menu.NoButtonSelected)
            { Menu.DoLink("continue"); }
        }
        /// <summary>
        /// Runs alongside Soundcheck_Update on the skip passage, where menu cancel follows
        /// "continue" instead.
        /// </summary>
        [StoryCue("soundcheck-skip", CueType.Update)]
        private void Soundcheck_Skip_Update()
        {
            if (Twine.State != StoryState.Idle) { return; }
            if (App.current.Controls.MenuCancel.WasPressed)
            { Menu.DoLink("continue"); }
        }
        [StoryCue("soundcheck-intro", CueType.Enter)]
        private void Soundcheck_Intro_Enter()
        {
            // Clears any UI selection left from the previous screen before the soundcheck rect is
            // shown.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            Soundcheck_ButtonContinue.gameObject.SetActive(true);
            Soundcheck_Rect.gameObject.SetActive(true);
        }
        /// <summary>
        /// Repeats the intro's submit check on top of Soundcheck_Update, but without its idle-state
        /// and no-selection conditions.
        /// </summary>
        [StoryCue("soundcheck-intro", CueType.Update)]
        private void Soundcheck_Intro_Update()
        {
            Menu.ButtonDefaultTest(Soundcheck_ButtonContinue);
            if (App.current.Controls.MenuSubmit.WasPressed && Twine.HasLink("continue"))
            { Menu.DoLink("continue"); }
        }
        [StoryCue("soundcheck-intro", CueType.Exit)]
        private void Soundcheck_Intro_Exit()
        {
            Soundcheck_ButtonContinue.gameObject.SetActive(false);
        }
        [StoryCue("soundcheck-test", CueType.Enter)]
        private void Soundcheck_Test_Enter()
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            // Stop then Play restarts the loop from the start; volume goes back to 1 because a
            // correct answer fades it to 0 in Soundcheck_Button.
            Soundcheck_ChannelFlyLoop.Stop();
            Soundcheck_ChannelFlyLoop.volume = 1;
            Soundcheck_ChannelFlyLoop.Play();
        }
        /// <summary>
        /// Runs once a soundcheck passage has finished producing its output, so current text and
        /// links are final here.
        /// </summary>
        [StoryCue("soundcheck-intro", CueType.Done)]
        [StoryCue("soundcheck-test", CueType.Done)]
        [StoryCue("soundcheck-yes", CueType.Done)]
        [StoryCue("soundcheck-no", CueType.Done)]
        [StoryCue("soundcheck-skip", CueType.Done)]
        private void Soundcheck_Layout()
        {
            int lines = 0;
            // Children named "line1", "line2" and so on are filled in order, and any not used are
            // left hidden.
            Transform textContainer = Soundcheck_Rect.Find("text");
            //Create a series of lines.
            for (int i = 0; i < textContainer.childCount; i++)
            { textContainer.GetChild(i).gameObject.SetActive(false); }
            foreach (StoryText text in Twine.GetCurrentText())
            {
                // Blank or whitespace-only text takes no line slot; for texts "Hello", " ",
                // "World" line1 gets "Hello" and line2 gets "World".
                if (text.Text.Trim().Length < 1) { continue; }
                lines++;
                // Text beyond the last available lineN child is dropped, since the loop stops at
                // the first missing name.
                Transform lineTransform = textContainer.Find(string.Format("line{0}", lines)); if (lineTransform == null) { break; }
                lineTransform.GetComponent<TextMeshProUGUI>().text = text.Text;
                lineTransform.gameObject.SetActive(true);
            }
            Soundcheck_ButtonSkip.gameObject.SetActive(Twine.HasLink("skip"));
            // The whole rect acts as a button only when a "continue" link is present; test buttons
            // stay hidden until Soundcheck_Test_Done.
            Soundcheck_Rect.GetComponent<Button>().enabled = false;
            Soundcheck_Rect.Find("test-buttons").gameObject.SetActive(false);
            foreach (StoryLink link in Twine.GetCurrentLinks())
            {
                if (link.Name == "continue")
                {
                    float delay;
                    // A "continue" link whose text parses as a number is taken as an auto-continue
                    // delay in seconds, so text "2.5" follows the link 2.5 seconds later.
                    if (float.TryParse(link.Text, out delay))
                    {
                        _soundcheckAutoContinue = this.Timeline()
                            .Hold(delay)
                            .Do(s => Menu.DoLink(link.Name))
                            .Play();
                    }
                    Soundcheck_Rect.GetComponent<Button>().enabled = true;
                }
            }
        }
        /// <summary>
        /// Side the fly sound plays on for the test; within this class it keeps its initial Left
        /// value, so only the left control counts as correct.
        /// </summary>
        private Side _soundcheckSide = Side.Left;
        /// <summary>
        /// Stopped on exit from the test, yes, no and skip passages so a pending auto-continue
        /// cannot fire on a later passage.
        /// </summary>
        private Timeline _soundcheckAutoContinue;
        [StoryCue("soundcheck-test", CueType.Exit)]
        [StoryCue("soundcheck-yes", CueType.Exit)]
        [StoryCue("soundcheck-no", CueType.Exit)]
        [StoryCue("soundcheck-skip", CueType.Exit)]
        private void Soundcheck_StopTimer()
        {
            if (_soundcheckAutoContinue != null)
            { _soundcheckAutoContinue.Stop(); }
        }
        [StoryCue("soundcheck-test", CueType.Update)]
        private void Soundcheck_Test_Update()
        {
            if (Twine.State != StoryState.Idle) { return; }
            // The left and right checks are separate, so holding both in the same frame presses
            // left first, and the spam guard then blocks right.
            if (App.current.Controls.MenuLeft)
            { Soundcheck_TestButtonLeft(); }
            if (App.current.Controls.MenuRight)
            { Soundcheck_TestButtonRight(); }
        }
        [StoryCue("soundcheck-test", CueType.Done)]
        private void Soundcheck_Test_Done()
        {
            // Test buttons appear only when the test passage is done, and the fly loop is
            // restarted if it has stopped.
            Transform testButtons = Soundcheck_Rect.Find("test-buttons");
            testButtons.gameObject.SetActive(true);
            if (!Soundcheck_ChannelFlyLoop.isPlaying)
            { Soundcheck_ChannelFlyLoop.Play(); }
        }
        [StoryCue("soundcheck-test", CueType.Exit)]
        private void Soundcheck_Test_Exit()
        {
            Transform testButtons = Soundcheck_Rect.Find("test-buttons");
            testButtons.gameObject.SetActive(false);
        }
        public void Soundcheck_TestButtonLeft()
        {
            Soundcheck_Button(Side.Left);
        }
        public void Soundcheck_TestButtonRight()
        {
            Soundcheck_Button(Side.Right);
        }
        /// <summary>
        /// Plays the correct or wrong clip, then after a 0.1-second tween follows "yes" or "no"; a
        /// correct answer also fades the fly loop to silence and stops it.
        /// </summary>
        private void Soundcheck_Button(Side side)
        {
            // While the previous reaction timeline is still running, further presses are ignored.
            if (_soundcheckButtonReaction != null && !_soundcheckButtonReaction.IsEnded)
            { return; } //Block button spam
            bool correct = _soundcheckSide == side;
            Soundcheck_ChannelReaction.clip = correct ? Soundcheck_SfxCorrect : Soundcheck_SfxWrong;
            Soundcheck_ChannelReaction.Play();
            _soundcheckButtonReaction = this.Timeline()
                .Tween(0.1f, s =>
                {
                    if (correct)
                    { Soundcheck_ChannelFlyLoop.volume = 1 - s.Time; }

                })
                .Wait()
                .Do(s =>
                {
                    if (correct) { Soundcheck_ChannelFlyLoop.Stop(); }
                    Menu.DoLink(correct ? "yes" : "no");
                })
                .Play();
        }
        /// <summary>
        /// Holds the last reaction so Soundcheck_Button can tell whether one is still running.
        /// </summary>
        private Timeline _soundcheckButtonReaction;
        [StoryCue("soundcheck-yes", CueType.Enter)]
        [StoryCue("soundcheck-no", CueType.Enter)]
        private IEnumerator Soundcheck_Test_Result()
        {
            // Clears the old lines and holds the story for 0.75 seconds before the yes or no
            // passage carries on.
            Transform textContainer = Soundcheck_Rect.Find("text");
            for (int i = 0; i < textContainer.childCount; i++)
            { textContainer.GetChild(i).gameObject.SetActive(false); }
            Twine.Pause();
            yield return new WaitForSeconds(0.75f);
            Twine.Resume();
        }
        [StoryCue("soundcheck-end", CueType.Enter)]
        private IEnumerator Soundcheck_End_Enter()
        {
            // The story stays paused until the fly loop fade finishes, or for one frame if the
            // loop is already silent.
            Twine.Pause();
            Events.Headphones.Param("detected", DetectHeadset.Detect()).Send();
            Soundcheck_Rect.gameObject.SetActive(false);
            // A playing loop fades from volume 1 to 0 over 1.5 seconds and is then stopped;
            // otherwise null makes the coroutine wait a single frame.
            yield return Soundcheck_ChannelFlyLoop.isPlaying ?
                this.Timeline().Tween(1.5f, s =>
                {
                    Soundcheck_ChannelFlyLoop.volume = 1 - s.Time;
                })
                .Wait().Do(s =>
                {
                    Soundcheck_ChannelFlyLoop.Stop();
                })
                .Play().Coroutine
                : null;
            Twine.Resume();
        }
        #endregion
        #region MainMenu
        public RectTransform MainMenu_Rect;
        public TextMeshProUGUI MainMenu_BestPointsField;
        public string MainMenu_BestPointsFormat;
        public TextMeshProUGUI MainMenu_BestDistanceField;
        public string MainMenu_BestDistanceFormat;
        public Button MainMenu_ButtonResume;
        public Button MainMenu_ButtonNewGame;
        public Button MainMenu_ButtonQuit;
        
        private int _levelSelectCheatClicks = 0;
        [StoryCue("main menu", CueType.Enter)]
        private IEnumerator Main_Enter()
        {
            // Holds the story for one frame before the main menu is laid out.
            Twine.Pause();
            yield return null;
            Twine.Resume();
            // Resume is offered only outside festival mode and when a savepoint exists to continue
            // from.
            bool continueEnabled = !Menu.FestivalMode && StoryManager.HasContinuePoint(StoryContinueType.Savepoint);
            MainMenu_ButtonResume.gameObject.SetActive(continueEnabled);
            MainMenu_ButtonQuit.gameObject.SetActive(false);
            // Both format strings take the stored best value as their only argument.
            MainMenu_BestPointsField.text = string.Format(MainMenu_BestPointsFormat, App.current.BestPoints);
            MainMenu_BestDistanceField.text = string.Format(MainMenu_BestDistanceFormat, App.current.BestDistance);
            MainMenu_Rect.gameObject.SetActive(true);
        }
        /// <summary>
        /// Shared by resume and new game; the link being followed decides the continue type, and a
        /// null passage means no particular chapter is requested, unlike Chapters_Select.
        /// </summary>
        [StoryCue("main menu", "resume", CueType.Enter)]
        [StoryCue("main menu", "newgame", CueType.Enter)]
        private void Main_Link_Game()
        {
            Menu.PlaySound(Menu.SfxStartGame);
            Menu.StartGame_continueType = Twine.CurrentLinkInAction.Name == "resume" ? StoryContinueType.Resume : StoryContinueType.NewGame;
            Menu.StartGame_passage = null;
        }
        [StoryCue("main menu", "options", CueType.Enter)]
        [StoryCue("main menu", "chapters", CueType.Enter)]
        private void Main_Link_Subscreen()
        {
            Menu.PlaySound(Menu.SfxSelect);
        }
        [StoryCue("main menu", "quit", CueType.Enter)]
        private IEnumerator Main_Link_Quit()
        {
            // Hides the menu and pauses the story so nothing moves on while the effects fade out
            // over 1 second before the app quits.
            Main_Exit();
            Twine.Pause();
            yield return MenuFx_FadeOut(1f);
            App.current.Quit();
        }
        [StoryCue("main menu", CueType.Update)]
        private void Main_Update()
        {
            // The focus default falls on resume when that button is shown, otherwise on new game.
            Menu.ButtonDefaultTest(MainMenu_ButtonResume.gameObject.activeSelf ? MainMenu_ButtonResume : MainMenu_ButtonNewGame);
        }
        [StoryCue("main menu", CueType.Exit)]
        private void Main_Exit()
        {
            MainMenu_Rect.gameObject.SetActive(false); 
        }
        #endregion
        #region Controller
        public RectTransform Controller_Rect;
        public RectTransform Controller_ChoiceArea;
        public TextMeshProUGUI Controller_Title;
        public Button Controller_ChoicePrefab;
        public Button Controller_ContinueButton;
        public Button Controller_BackButton;

        /// <summary>
        /// The two titles are inspector-editable, and only the active one is set by the code shown.
        /// </summary>
        public string Controller_TitleActive = "Select your controls";
        public string Controller_TitlePassive = "You can use either";

        private bool controller_comingFromOptions = false;

        [StoryCue("controller", CueType.Enter)]
        private IEnumerator Controller_Enter()
        {
            Controller_Title.text = Controller_TitleActive;
            Controller_ContinueButton.gameObject.SetActive(false);
            Controller_BackButton.gameObject.SetActive(false);
            //Clean house
            for (int i = 0; i < Controller_ChoiceArea.childCount; i++)
            { GameObject.Destroy(Controller_ChoiceArea.GetChild(i).gameObject); }
            //Generate Buttons
            for (int i = 0; i < Menu.Options_ControllerSettings.Length; i++)
            {
                ControllerOption option = Menu.Options_ControllerSettings[i];
                if (!option.IsAvailable) { continue; }
                Controller_InitButton(option);
            }
            yield return null;
            Controller_Rect.gameObject.SetActive(true);
        }
        private void Controller_InitButton(ControllerOption option)
        {
            //Prepare button
            Button button = Instantiate<Button>(Controller_ChoicePrefab);
            button.transform.SetParent(Controller_ChoiceArea);
            button.transform.localPosition = Vector3.zero;
            button.transform.localScale = Vector3.one;
            //Assign button image
            button.transform.Find("image").GetComponent<Image>().sprite = option.ChoiceGraphic;

            TextMeshProUGUI activeText = button.transform.Find("active-text").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI passiveText = button.transform.Find("passive-text").GetComponent<TextMeshProUGUI>();
            activeText.text = option.ChoiceText;
            activeText.gameObject.SetActive(true);
            passiveText.gameObject.SetActive(false);
            //Bind event
            button.onClick.AddListener(() =>
            {
                // The lambda captures this call's option, so each button reports and selects its
                // own controller before following "continue".
                Events.Controller.Param("type", option.Controller.ToString()).Param("source", "start").Send();
                App.current.Controls.Controller = option.Controller;
                Menu.DoLink("continue");
            });
        }
        [StoryCue("controller", CueType.Exit)]
        private IEnumerator Controller_Exit()
        {
            //Acknowledged Controller Selection Screen
            PlayerPrefs.SetString(Pref_DoneController, "true");
            PlayerPrefs.Save();
            // Holds the story for half a second after hiding the screen, before the next passage
            // carries on.
            Twine.Pause();
            Controller_Rect.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            Twine.Resume();
        }
        #endregion
        #region NewGame
        [StoryCue("newgame", CueType.Enter)]
        private void NewGame_Enter()
        {
            // Only whether the key exists is checked, matching how Controller_Exit records it.
            Twine.Vars.doneController = PlayerPrefs.HasKey(Pref_DoneController);
        }
        #endregion
        #region InGame
        [StoryCue("ingame", CueType.Enter)]
        private void InGame_Enter()
        {
            // Switches the menu effects off at once, while startgame fades them out over a quarter
            // second.
            MenuFx_FadeOut(0);
        }
        #endregion
        #region StartGame
        [StoryCue("startgame", CueType.Enter)]
        private void StartGame_Enter()
        {
            MenuFx_FadeOut(0.25f);
        }
        #endregion
        #region Chapters
        public RectTransform Chapters_Rect;
        public Button Chapters_CheatButton;
        [FormerlySerializedAs("FormatRevealed")]
        public string Chapters_FormatRevealed = "{0,2:#0}. {1}";
        [FormerlySerializedAs("FormatHidden")]
        public string Chapters_FormatHidden = "{0,2:#0}. ???";
        /// <summary>
        /// Filled on the first entry and reused afterwards, so links added to the hierarchy later
        /// are not picked up.
        /// </summary>
        private ChapterLink[] chapters_links;
        /// <summary>
        /// Reads the formats from the main menu registered on App.current.Menu; with the default
        /// formats, number 3 and title "Intro" give " 3. Intro", and a hidden chapter gives " 3.
        /// ???".
        /// </summary>
        public string Chapters_FormatLinkText(bool revealed, int number, string title = null)
        {
            return revealed ? string.Format(App.current.Menu.MainMenu.Chapters_FormatRevealed, number, title)
                : string.Format(App.current.Menu.MainMenu.Chapters_FormatHidden, number);
        }
        private int chapters_cheatTaps = 0;
        /// <summary>
        /// Taps on the cheat button needed before every chapter is treated as already played.
        /// </summary>
        private const int chapters_cheatTapCount = 10;
        private bool chapters_cheating = false;
        private Button chapters_defaultButton;
        [StoryCue("choose chapter", CueType.Enter)]
        private void Chapters_Enter()
        {
            // Chapter links are gathered once and reused; their order in the hierarchy sets the
            // chapter numbers, starting at 1. The screen is shown first: only active objects are found.
            Chapters_Rect.gameObject.SetActive(true);
            // Only active links are returned by GetComponentsInChildren here, which is why the
            // rect is shown first.
            if (chapters_links == null)
            { chapters_links = Chapters_Rect.transform.Find("chapters").GetComponentsInChildren<ChapterLink>(); }
            for (int i=0; i<chapters_links.Length; i++)
            {
                ChapterLink link = chapters_links[i];
                link.Number = i + 1;
                // The conditional has the lowest precedence, so festival mode, cheat mode or a
                // new-game link each make the chapter count as played, and only otherwise does
                // visit history decide.
                bool playedBefore = Menu.FestivalMode || chapters_cheating ||
                    link.ContinueType == StoryContinueType.NewGame ? true
                    : StoryManager.HasEverVisited(link.PassageName);
                link.RefreshState(playedBefore);
            } //Set up level selection buttons
            // The flag makes sure the cheat listener is added once, even though this method runs
            // on each entry and again from Chapters_CheatClick.
            if (chapters_cheatSetup)
            { Chapters_CheatButton.onClick.AddListener(Chapters_CheatClick); chapters_cheatSetup = false; }
            for (int i = 0; i < chapters_links.Length; i++)
            {
                ChapterLink link = chapters_links[i];
                if(i == 0) { chapters_defaultButton = link.Button; }
                //Initialize and override navigation for chapter selection.
                Navigation navigation = link.Button.navigation;
                // The first link has no chapter above it, so it looks upward with FindSelectable,
                // turned by this object's rotation.
                navigation.selectOnUp = i > 0 ? chapters_links[i - 1].Button : link.Button.FindSelectable(transform.rotation * Vector3.up);
                // Moving down stops at the last link or at a next link that is not interactable,
                // since down is then set to null.
                navigation.selectOnDown = i < (chapters_links.Length - 1) && chapters_links[i + 1].Button.IsInteractable() ? chapters_links[i + 1].Button : null;
                navigation.selectOnRight = link.Button.FindSelectable(transform.rotation * Vector3.right);
                navigation.selectOnLeft = link.Button.FindSelectable(transform.rotation * Vector3.left);
                link.Button.navigation = navigation;
            }
            // Focus always starts on the first chapter link, which is also the default kept by
            // Chapters_Update.
            Menu.FocusButton(chapters_links[0].Button);
        }
        private void Chapters_CheatClick()
        {
            //Due to mandatory button setup, rather than detecting a text press we must detect the image.
            //Bear in mind to remove this feature, you'll have to disable the button entirely.
            chapters_cheatTaps++;
            // Ten taps with the default count turn cheat mode on, disable the button and re-run
            // Chapters_Enter so every link is refreshed as played.
            if (chapters_cheatTaps >= chapters_cheatTapCount)
            {
                chapters_cheating = true;
                Chapters_CheatButton.interactable = false;
                Chapters_Enter();
                Debug.Log("Entering cheat mode");
            }
        }
        /// <summary>
        /// Stores the chosen passage and continue type on the shared menu, then follows "load"
        /// directly on the story rather than through Menu.DoLink.
        /// </summary>
        public void Chapters_Select(string passageName, StoryContinueType continueType)
        {
            Menu.PlaySound(Menu.SfxStartGame);
            Chapters_Rect.gameObject.SetActive(false);
            Menu.StartGame_continueType = continueType;
            Menu.StartGame_passage = passageName;
            Twine.DoLink("load");
        }
        private bool chapters_cheatSetup = true;
        [StoryCue("choose chapter", CueType.Update)]
        private void Chapters_Update()
        {
            Menu.ButtonDefaultTest(chapters_defaultButton);
            Menu.ButtonBackTest(true);
        }
        [StoryCue("choose chapter", CueType.Exit)]
        private void Chapters_Exit()
        {
            Chapters_Rect.gameObject.SetActive(false);
        }
        #endregion
    }
}
