/*
 * Drives the game's menu and in-game HUD screens from Twine story passages: methods tagged with
 * StoryCue run when a passage is entered, updated, left or finished, or when one of its links is
 * followed, and each one shows or hides its own RectTransform. Awake hides every screen and
 * subscribes to passage and App game-load events, and game load then hooks the StoryManager dialog
 * and tutorial events that drive the skip button and tutorial overlays. Cues that need time pause
 * the story, wait in a coroutine, then resume it. Fades, delays and the credits slideshow run on
 * Timeline objects kept in fields so later cues can stop them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using InControl;
using TMPro;
using Cradle;
using OblaNia;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using OblaNia.BlindDrive;

namespace OblaNia.BlindDrive
{
    public class MenuShared : MonoBehaviour
    {
        /// <summary>
        /// Shown when a game loads and hidden again when it unloads, independent of which passage
        /// is active.
        /// </summary>
        public CanvasGroup DashboardBackground;
        
        public AudioSource UiAudio;

        public AudioClip SfxSelect;
        public AudioClip SfxStartGame;
        public AudioClip SfxSubmenu;
        public AudioClip SfxBack;
        public AudioClip SfxPause;
        public AudioClip SfxOption;
        public AudioClip SfxNavigate;

        private Timeline _menuFxFade;
        
        internal StoryContinueType StartGame_continueType;
        internal string StartGame_passage;

        public RectTransform InGame_Rect;
        /// <summary>
        /// Seconds the skip button stays invisible after a dialog starts before it fades in.
        /// </summary>
        public float InGame_SkipDelay = 3f;
        /// <summary>
        /// Seconds the pause button stays invisible after entering the ingame passage before it
        /// fades in.
        /// </summary>
        public float InGame_PauseDelay = 3f;
        public CanvasGroup InGame_SkipButton;
        public CanvasGroup InGame_PauseButton;
        public CanvasGroup InGame_TutorialOverlayMid;
        public CanvasGroup InGame_TutorialOverlayLeft;
        public CanvasGroup InGame_TutorialOverlayRight;
        /// <summary>
        /// Tracks whether a dialog is running, kept up to date even while another passage is active
        /// so the skip button can be restored after the pause menu.
        /// </summary>
        bool inGame_PlayingDialog = false;
        Timeline inGame_PauseFadeIn = null;
        Timeline inGame_SkipFade = null;

        Timeline _tutorialFade = null;
        CanvasGroup _tutorialOverlay = null;
        /// <summary>
        /// Seconds used both for the tutorial overlay fade-in and fade-out and subtracted from the
        /// option's TutorialDelay so the overlay is fully shown at that delay.
        /// </summary>
        const float TutorialOverlayFadeInTime = 0.2f;

        public RectTransform Pause_Rect;
        public Button Pause_ButtonResume;
        public Button Pause_ButtonOptions;

        public RectTransform Crash_Rect;
        public TextMeshProUGUI Crash_DistanceValue;
        public string Crash_DistanceFormat;
        public TextMeshProUGUI Crash_PointsValue;
        public CanvasGroup Crash_Contents;
        public string Crash_PointsFormat;
        /// <summary>
        /// Seconds Crash_Enter waits before showing the results screen.
        /// </summary>
        public float Crash_EnterDelay = 3.2f;
        public Button Crash_ButtonContinue;
        public Button Crash_ButtonEnd;
        public Button Crash_ButtonExit;

        public RectTransform Options_Rect;
        public ControllerOption[] Options_ControllerSettings;
        public Image Options_controllerGraphic;
        public TextMeshProUGUI Options_controllerText;
        public TextMeshProUGUI Options_vibrateValue;
        public Button Options_ControlsButtonActive;
        public Button Options_ControlsButtonPassive;
        public Button Options_VibrateButton;
        public Button Options_SoundcheckButton;
        public Button Options_CreditsButton;
        public Button Options_BackButton;
        public Button Options_FestivalButton;
        public TextMeshProUGUI Options_FestivalText;

        ControllerType options_startController;
        ControllerType[] options_controllerTypes = null;
        int options_festivalTaps = 0;
        /// <summary>
        /// Number of Options_FestivalClick calls needed to toggle festival mode; the counter resets
        /// after each toggle.
        /// </summary>
        const int options_festivalTapCount = 10;
        Timeline options_festivalModeFade = null;

        public RectTransform Credits_Rect;
        public RectTransform Credits_SlidesContainer;
        public Button Credits_ButtonBack;
        public float Credits_SlidePauseTime = 0.6f;
        public float Credits_SlideFadeTime = 0.8f;
        public float Credits_SlideAdvanceTime = 3f;
        /// <summary>
        /// Index of the credits slide currently shown; -1 means none has been shown yet, so the
        /// first Credits_Advance shows child 0.
        /// </summary>
        int credits_slide = -1;
        Timeline credits_fadeTimeline = null;
        Timeline credits_advanceTimeline = null;

        public BlindDriveMenu Twine { get; private set; }
        public MenuMain MainMenu {get;internal set;}

        void Awake ()
        {
            // Story events, links and passage state all go through this sibling component, so it
            // must be on the same GameObject.
            this.Twine = this.GetComponent<BlindDriveMenu>();

            this.InGame_Rect.gameObject.SetActive(false);
            this.Crash_Rect.gameObject.SetActive(false);
            this.Pause_Rect.gameObject.SetActive(false);
            this.Options_Rect.gameObject.SetActive(false);
            this.Credits_Rect.gameObject.SetActive(false);
            // Every screen starts hidden; the cues below activate only the one for the current
            // passage.
            App.current.layoutDashboard.gameObject.SetActive(false);
            this.DashboardBackground.gameObject.SetActive(false);
            this.MouseAutoHide = false;

            // Hides all three tutorial overlays and clears the dialog flag before any game is
            // loaded.
            this.InGame_Init();

            this.Twine.OnPassageEnter += this.OnPassageEnter;
            
            App.current.OnGameLoaded += this.App_OnGameLoaded;
            App.current.OnGameUnloading += this.App_OnGameUnloading;
        }
        
        void Start ()
        {
        }
        
        void OnDestroy ()
        {
            // Guards against Twine or App.current already being null during teardown before
            // unsubscribing.
            if (this.Twine != null)
                this.Twine.OnPassageEnter -= this.OnPassageEnter;

            if (App.current != null)
            {
                App.current.OnGameLoaded -= this.App_OnGameLoaded;
                App.current.OnGameUnloading -= this.App_OnGameUnloading;
            }
        }

        void App_OnGameLoaded ()
        {
            // Subscribes to the current game's StoryManager here rather than in Awake because
            // Game.current only exists after a game is loaded.
            this.DashboardBackground.gameObject.SetActive(true);
            Game.current.StoryManager.OnDialogStart += this.InGame_DialogStart;
            Game.current.StoryManager.OnDialogEnd += this.InGame_DialogEnd;
            Game.current.StoryManager.OnTutorialCarApproach += this.InGame_TutorialCarApproach;
            Game.current.StoryManager.OnTutorialCarDone += this.InGame_TutorialCarDone;
        }

        void App_OnGameUnloading ()
        {
            this.DashboardBackground.gameObject.SetActive(false);
            // Resets the tutorial overlays and dialog flag so a later game starts with them
            // hidden, then unsubscribes from this game's StoryManager.
            this.InGame_Init();
            Game.current.StoryManager.OnDialogStart -= this.InGame_DialogStart;
            Game.current.StoryManager.OnDialogEnd -= this.InGame_DialogEnd;
            Game.current.StoryManager.OnTutorialCarApproach -= this.InGame_TutorialCarApproach;
            Game.current.StoryManager.OnTutorialCarDone -= this.InGame_TutorialCarDone;
        }

        // settings
        public bool FestivalMode 
        {
            // Reads true only when the key exists and holds 1; a missing key counts as off.
            get { return PlayerPrefs.HasKey("festivalMode") && PlayerPrefs.GetInt("festivalMode") == 1; }
            set
            {
                PlayerPrefs.SetInt("festivalMode", value ? 1 : 0);
                // Saves immediately so the toggle persists even if the app is closed without a
                // normal shutdown.
                PlayerPrefs.Save(); 
            }
        }

        // ui helpers
        
        public Coroutine MainMenuLoad ()
        {
            // Returns null when the menu scene is already loaded, so a caller yielding on the
            // result just waits one frame.
            if (SceneManager.GetSceneByName("menu").isLoaded)
                return null;
            return StartCoroutine(this.MainMenuLoader(true));
        }
        
        public Coroutine MainMenuUnload ()
        {
            if (!SceneManager.GetSceneByName("menu").isLoaded)
                return null;
            // Clears the cues and destroys the MainMenu object before the scene unload starts.
            this.Twine.AdditionalCues = new GameObject[0]; // strip the cues added for the title screen
            this.Twine.CuesClear();
            GameObject.Destroy(this.MainMenu.gameObject);
            return StartCoroutine(this.MainMenuLoader(false));
        }
        
        IEnumerator MainMenuLoader (bool load)
        {
            if (load)
            {
                yield return SceneManager.LoadSceneAsync("menu", LoadSceneMode.Additive);
            }
            else
            {
                // After the scene is gone, unused assets are released and a garbage collection is
                // forced so the menu's memory is reclaimed before play continues.
                yield return SceneManager.UnloadSceneAsync("menu");
                yield return Resources.UnloadUnusedAssets();
                GC.Collect();
            }
        }

        // mouse control
        
        void OnPassageEnter (StoryPassage passage)
        {
            // A passage tagged "nomouse" turns on auto-hide and hides the cursor right away; any
            // other passage turns auto-hide off without showing the cursor again.
            if (passage.Tags.Contains("nomouse"))
            {
                this.MouseAutoHide = true;
                this.MouseHide();
            }
            else
            {
                this.MouseAutoHide = false;
            }
        }
        
        public InControlInputModule InputModule
        {
            // Yields null when the active EventSystem's input module is not an
            // InControlInputModule.
            get { return EventSystem.current.currentInputModule as InControlInputModule; }
        }

        public void MouseHide ()
        {
            Cursor.visible = false;
        }

        public bool MouseAutoHide { get; set; }

        public void PlaySound (AudioClip clip)
        {
            // Ignoring listener pause lets menu sounds play while the AudioListener is paused.
            this.UiAudio.ignoreListenerPause = true;
            this.UiAudio.PlayOneShot(clip, 1f);
        }

        public void FocusButton (Button button)
        {
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            // Calling OnSelect directly applies the button's selected visual state in addition to
            // making it the EventSystem selection.
            button.OnSelect(null);
        }

        public void DoLink (string link)
        {
            switch (link)
            {
                // sfx for back buttons
                case "back":
                    // Only the "back" link gets its own sound; every link, including "back", is
                    // then passed to the story.
                    this.PlaySound(this.SfxBack);
                    break;
            }
            this.Twine.DoLink(link);
        }

        public bool AssertPassage(string passage)
        {
            return this.Twine.CurrentPassageName == passage;
        }

        public void ButtonBackTest(bool doCheck = true)
        {
            // Follows "back" only when the story is idle, the current passage offers a "back" link
            // and cancel was pressed this frame; passing false skips the test entirely.
            if (doCheck && this.Twine.State == StoryState.Idle && this.Twine.HasLink("back")
                && App.current.Controls.MenuCancel.WasPressed)
            {
                this.DoLink("back");
            }
        }

        public void ButtonDefaultTest(Button button)
        {
            // Gives keyboard or gamepad navigation a starting point: when up or down is pressed
            // and nothing active is selected, the given usable button gets focus.
            if (button != null && button.enabled && button.IsInteractable())
            {
                if (App.current.Controls.MenuUp.WasPressed || App.current.Controls.MenuDown.WasPressed)
                {
                    if (this.NoButtonSelected)
                    {
                        this.FocusButton(button);
                    }
                }
            }
        }

        public bool NoButtonSelected
        {
            // Also true when the selected object exists but is inactive in the hierarchy, such as
            // a button on a screen that was just hidden.
            get { return EventSystem.current.currentSelectedGameObject == null || ! EventSystem.current.currentSelectedGameObject.activeInHierarchy; }
        }

        // enter main menu mode

        [StoryCue("menu load", CueType.Enter)]
        IEnumerator MenuLoad_Enter ()
        {
            // The story is paused while the menu scene loads additively, then resumed and sent
            // straight to the "title" link.
            this.Twine.Pause();
            yield return this.MainMenuLoad();
            this.Twine.Resume();
            this.DoLink("title");
        }

        // enter game

        [StoryCue("startgame", CueType.Enter)]
        IEnumerator StartGame_Enter ()
        {
            // Pauses the story for 1.5 seconds, then hides the cursor and starts the game using
            // the continue type and passage held in the StartGame_ fields before resuming.
            this.Twine.Pause();

            yield return new WaitForSeconds(1.5f);
            this.MouseHide();
            App.current.GameStart(this.StartGame_continueType, this.StartGame_passage);
            this.Twine.Resume();
        }

        // ingame mode

        void InGame_Init ()
        {
            inGame_PlayingDialog = false;
            
            this.InGame_TutorialOverlayMid.gameObject.SetActive(false);
            this.InGame_TutorialOverlayLeft.gameObject.SetActive(false);
            this.InGame_TutorialOverlayRight.gameObject.SetActive(false);
        }

        [StoryCue("ingame", CueType.Enter)]
        void InGame_Enter ()
        {
            // Reactivates the dashboard, which the pause, crash and options screens hide.
            App.current.layoutDashboard.gameObject.SetActive(true);
            this.InGame_Rect.gameObject.SetActive(true);

            // fade buttons in only when not returning from the pause menu
            if (this.Twine.PassageHistory.Last() == "pause menu")
            {
                // Coming back from the pause menu, both buttons appear at once; the skip button
                // shows only if a dialog is still playing.
                InGame_SkipButton.alpha = 1f;
                InGame_SkipButton.gameObject.SetActive(inGame_PlayingDialog);
                InGame_PauseButton.alpha = 1f;
            }
            else
            {
                InGame_SkipButton.gameObject.SetActive(false);
                InGame_PauseButton.alpha = 0f;
            
                // Otherwise the pause button stays invisible for InGame_PauseDelay seconds, then
                // the tween writes its progress straight into the button's alpha.
                inGame_PauseFadeIn = this.Timeline(TimelineMode.Update)
                    .Hold(InGame_PauseDelay)
                    .Tween(1f, s => { InGame_PauseButton.alpha = s.Time; })
                    .Play();
            }
        }
        
        [StoryCue("ingame", CueType.Update)]
        void InGame_Update ()
        {
            // end game after crash animation
            if (Game.current.GameState == GameState.Crashing)
            {
                // Runs each update while the game is in the Crashing state; GameOverCrash picks
                // the "crash" results passage, otherwise the "endgame" one.
                if (Game.current.GameOverCrash)
                {
                    this.DoLink("crash");
                }
                else
                {
                    this.DoLink("endgame");
                }
            }

            if (App.current.Controls.Pause.WasPressed)
            {
                this.DoLink("pause");
            }

            // skip dialog
            if (inGame_PlayingDialog && App.current.Controls.Skip.WasPressed)
            {
                this.InGame_DialogSkip();
            }
        }

        [StoryCue("ingame", CueType.Exit)] 
        void InGame_Exit ()
        {
            // Stops pending fades so they cannot change button alpha while another screen is
            // showing.
            if (inGame_SkipFade != null) inGame_SkipFade.Stop();
            if (inGame_PauseFadeIn != null) inGame_PauseFadeIn.Stop();
            this.InGame_Rect.gameObject.SetActive(false);
        }
        
        void InGame_DialogStart ()
        {
            // The flag is set before the passage check so a dialog that starts during the pause
            // menu still shows its skip button when InGame_Enter runs again.
            inGame_PlayingDialog = true;
            if (! AssertPassage("ingame"))
                return;

            InGame_SkipButton.gameObject.SetActive(true);
            InGame_SkipButton.alpha = 0f;
            
            // The skip button is enabled at alpha 0 and fades in only after InGame_SkipDelay
            // seconds.
            inGame_SkipFade = this.Timeline(TimelineMode.Update)
                .Hold(InGame_SkipDelay)
                .Tween(1f, s => { InGame_SkipButton.alpha = s.Time; })
                .Play();
        }
        
        void InGame_DialogEnd ()
        {        
            // Clears the flag even off the ingame passage so InGame_Enter does not restore a skip
            // button for a finished dialog.
            inGame_PlayingDialog = false;
            if (! AssertPassage("ingame"))
                return;
            if (inGame_SkipFade != null) inGame_SkipFade.Stop();
            InGame_SkipButton.gameObject.SetActive(false);
        }

        public void InGame_DialogSkip ()
        {
            // Skipping is ignored unless the ingame passage is current.
            if (! AssertPassage("ingame"))
                return;
            if (Game.current != null)
                Game.current.StoryManager.SkipDialog();
        }

        void InGame_TutorialCarApproach (Car car)
        {
            // Stops any running tutorial fade so a new approach restarts the overlay from alpha 0.
            if (_tutorialFade != null) _tutorialFade.Stop();
            
            // find active driving method
            ControllerOption opt = this.Options_ControllerSettings.Where((op) => op.Controller == App.current.Controls.Controller).FirstOrDefault();
            
            // Options that ask for the middle overlay always get it; otherwise a car on the right
            // side gets the left overlay and any other side gets the right overlay.
            this._tutorialOverlay = opt.TutorialOverlayMid ? this.InGame_TutorialOverlayMid 
                : (car.Side == Side.Right ? this.InGame_TutorialOverlayLeft : this.InGame_TutorialOverlayRight);
            
            var sideHighlighter = this._tutorialOverlay.GetComponent<Image>();
            if (sideHighlighter != null)
            {
                // The overlay's own Image acts as the side highlight and is shown only when the
                // option asks for it.
                sideHighlighter.enabled = opt.TutorialOverlaySideVisible;
            }

            _tutorialOverlay.alpha = 0f;
            this._tutorialOverlay.gameObject.SetActive(true);

            // fade
            _tutorialFade = this.Timeline(TimelineMode.Update);
            
            // The overlay must have a child named "Image" and a TextMeshProUGUI somewhere below
            // it.
            Image tutorialGraphic = this._tutorialOverlay.transform.Find("Image").GetComponent<Image>();
            TextMeshProUGUI tutorialText = this._tutorialOverlay.GetComponentInChildren<TextMeshProUGUI>();
            
            tutorialText.text = opt.TutorialText;
            
            // With an idle graphic: fade in over 0.2 seconds showing it, hold, then switch to the
            // steer graphic. For TutorialDelay 1.0 the idle graphic is fully visible at 0.2 s and
            // the steer graphic appears at 1.0 s.
            if (tutorialGraphic != null && opt.TutorialIdleGraphic != null)
            {
                // initial display
                tutorialGraphic.sprite = opt.TutorialIdleGraphic;
                // initial display
                _tutorialFade
                    .Tween(TutorialOverlayFadeInTime, s => { _tutorialOverlay.alpha = s.Time; })
                    .Hold(opt.TutorialDelay - TutorialOverlayFadeInTime);
                
                // subsequent display
                if (opt.TutorialSteerGraphic != null)
                {
                    _tutorialFade.Do(s => {
                        // A scale of -1 on x mirrors the steer graphic when the car is on the
                        // right and the option asks for flipping.
                        tutorialGraphic.transform.localScale = new Vector3(
                            car.Side == Side.Right && opt.TutorialFlipImage ? -1 : 1, 
                            1, 1);
                        tutorialGraphic.sprite = opt.TutorialSteerGraphic;
                    });
                }
            }
            else
            {
                // graphics not provided- just use the steer graphic, no animations
                if (tutorialGraphic != null)
                {
                    // Without an idle graphic the steer graphic is set at once and the overlay
                    // stays invisible until the delay is nearly over; for TutorialDelay 1.0 it
                    // holds 0.8 s, then fades in to be fully visible at 1.0 s.
                    tutorialGraphic.sprite = opt.TutorialSteerGraphic;
                    tutorialGraphic.transform.localScale = new Vector3(
                        car.Side == Side.Right && opt.TutorialFlipImage ? -1 : 1, 
                        1, 1);
                }
                // initial display
                _tutorialFade
                    .Hold(opt.TutorialDelay - TutorialOverlayFadeInTime)
                    .Tween(TutorialOverlayFadeInTime, s => { _tutorialOverlay.alpha = s.Time; });
            }
            
            _tutorialFade.Play();
        }

        void InGame_TutorialCarDone ()
        {
            if (_tutorialFade != null) _tutorialFade.Stop();

            // Fades the overlay out over 0.2 seconds by inverting the tween progress, then
            // deactivates it.
            _tutorialFade = this.Timeline(TimelineMode.Update)
                .Tween(TutorialOverlayFadeInTime, s => { _tutorialOverlay.alpha = 1f - s.Time; })
                .Wait()
                .Do(s => { this._tutorialOverlay.gameObject.SetActive(false); })
                .Play();
        }

        // pause mode

        [StoryCue("pause menu", CueType.Enter)]
        void Pause_Enter ()
        {
            this.PlaySound(this.SfxPause);
            // Flags the game as paused and reactivates every child of the pause screen, which
            // Pause_Exit turned off.
            App.current.IsGamePaused = true;
            for (int i = 0; i < Pause_Rect.childCount; i++)
                Pause_Rect.GetChild(i).gameObject.SetActive(true);
            // The dashboard is hidden while paused; InGame_Enter shows it again.
            App.current.layoutDashboard.gameObject.SetActive(false);
            this.Pause_Rect.gameObject.SetActive(true);
        }

        [StoryCue("pause menu", CueType.Update)]
        void Pause_Update ()
        {
            this.ButtonDefaultTest(this.Pause_ButtonResume);

            // Cancel and the pause button both act as resume, so pause toggles the menu.
            if (App.current.Controls.MenuCancel.WasPressed || App.current.Controls.Pause.WasPressed)
                this.DoLink("resume");
        }

        [StoryCue("pause menu", "resume", CueType.Enter)]
        void Pause_Link_Resume ()
        {
            this.PlaySound(this.SfxPause);
            // Unpauses the game as soon as the resume link is followed.
            App.current.IsGamePaused = false;
            this.Pause_Rect.gameObject.SetActive(false);
        }

        [StoryCue("pause menu", "exit game", CueType.Enter)]
        void Pause_Link_Exit ()
        {
            this.Pause_Rect.gameObject.SetActive(false);
        }

        [StoryCue("pause menu", CueType.Exit)]
        void Pause_Exit ()
        {
            // Turns off each child of the pause screen on leaving the passage; Pause_Enter turns
            // them back on.
            for (int i = 0; i < Pause_Rect.childCount; i++)
                Pause_Rect.GetChild(i).gameObject.SetActive(false);
        }

        // crash mode

        [StoryCue("crash", CueType.Enter)]
        [StoryCue("endgame", CueType.Enter)]
        IEnumerator Crash_Enter ()
        {
            // The story stays paused while the crash animation plays, so Crash_Update and
            // EndGame_Update ignore input until Resume.
            this.Twine.Pause();

            yield return new WaitForSeconds(this.Crash_EnterDelay);

            bool crashed = Game.current.GameOverCrash;
            // A crash offers continue and exit; reaching the end of the game offers only the end
            // button.
            this.Crash_ButtonContinue.gameObject.SetActive(crashed);
            this.Crash_ButtonExit.gameObject.SetActive(crashed);
            this.Crash_ButtonEnd.gameObject.SetActive(!crashed);

            App.current.layoutDashboard.gameObject.SetActive(false);

            // Contents stay invisible until the layout is rebuilt below, so the wrongly arranged
            // first frame is never seen.
            this.Crash_Contents.alpha = 0f;
            this.Crash_Rect.gameObject.SetActive(true);

            // The format strings come from the inspector and receive the game's distance and
            // points as argument 0.
            this.Crash_DistanceValue.text = string.Format(this.Crash_DistanceFormat, Game.current.Distance);
            this.Crash_PointsValue.text = string.Format(this.Crash_PointsFormat, Game.current.Points);

            // we have to rebuild the layout ourselves to get it to look right
            yield return null;
            // Requires a HorizontalLayoutGroup somewhere under Crash_Contents.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)this.Crash_Contents.GetComponentInChildren<HorizontalLayoutGroup>().transform);
            this.Crash_Contents.alpha = 1f;

            this.Twine.Resume();
        }

        [StoryCue("crash", CueType.Update)]
        void Crash_Update ()
        {
            // Input is ignored until Crash_Enter resumes the story.
            if (this.Twine.State != StoryState.Idle)
            {
                return;
            }

            this.ButtonDefaultTest(this.Crash_ButtonContinue);

            // Submit with no button focused counts as retry; cancel leaves the game.
            if (App.current.Controls.MenuSubmit.WasPressed && this.NoButtonSelected) {
                this.DoLink("retry");
            }
            else if (App.current.Controls.MenuCancel.WasPressed) {
                this.DoLink("exit game");
            }
        }

        [StoryCue("endgame", CueType.Update)]
        void EndGame_Update ()
        {
            if (this.Twine.State != StoryState.Idle)
            {
                return;
            }
            
            this.ButtonDefaultTest(this.Crash_ButtonEnd);
            
            // On the end screen submit and cancel both lead to the credits.
            if (App.current.Controls.MenuSubmit.WasPressed || App.current.Controls.MenuCancel.WasPressed) {
                this.DoLink("credits");
            }
        }

        [StoryCue("crash", "retry", CueType.Enter)]
        [StoryCue("crash", "exit game", CueType.Enter)]
        [StoryCue("endgame", "credits", CueType.Enter)]
        IEnumerator Crash_Link ()
        {
            // Hides the results screen and holds the story for half a second before letting the
            // link complete.
            this.Twine.Pause();

            this.Crash_Rect.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);
            // The link name is read before Resume so it still refers to the link that triggered
            // this cue.
            string link = this.Twine.CurrentLinkInAction.Name;
            this.Twine.Resume();

            if (link == "retry")
            {
                // Only retry restarts, from the last checkpoint; "exit game" and "credits"
                // continue through the story alone.
                App.current.GameStart(StoryContinueType.Checkpoint, null);
            }
        }

        [StoryCue("crash", CueType.Exit)]
        [StoryCue("endgame", CueType.Exit)]
        void Crash_Exit ()
        {
            this.Crash_Rect.gameObject.SetActive(false);
        }

        // options mode

        void Options_LoadControllerTypes ()
        {
            if (this.options_controllerTypes == null)
            {
                // Builds the cycle list once from every ControllerType value except Dummy, in enum
                // order, and caches it.
                options_controllerTypes = ((ControllerType[])Enum.GetValues(typeof(ControllerType)))
                    .Where((ctype) => ctype != ControllerType.Dummy).ToArray();
            }
        }

        [StoryCue("options", CueType.Done)]
        void Options_Done ()
        {
            // setup nav for keyb/gamepad

            this.Options_ControlsButtonActive.gameObject.SetActive(true);
            // Only the active controls button is shown while the options passage is current.
            this.Options_ControlsButtonPassive.gameObject.SetActive(false);
            
            // Explicit navigation makes down from the back button land on the controls button.
            this.Options_BackButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = this.Options_ControlsButtonActive };
            this.FocusButton(this.Options_ControlsButtonActive);

            // init settings
            this.Options_Rect.gameObject.SetActive(true);

            this.Options_InitControllerOption();
            this.Options_InitVibrateOption();

            this.Options_FestivalText.gameObject.SetActive(false);

            this.Options_SoundcheckButton.gameObject.SetActive(this.Twine.HasLink("sound check"));
            this.Options_CreditsButton.gameObject.SetActive(this.Twine.HasLink("credits"));

            // Records the controller on entry so Options_Exit can tell whether the player changed
            // it.
            this.options_startController = App.current.Controls.Controller;
        }

        [StoryCue("options", "controls", CueType.Enter)]
        void Options_Link_Controller ()
        {
            this.PlaySound(this.SfxOption);

            Options_LoadControllerTypes();
            
            // find an available controller type
            int controllerIndex = Array.IndexOf(options_controllerTypes, App.current.Controls.Controller);
            // Steps forward from the current controller, wrapping past the last entry to 0, until
            // an available type is found; if none is, the loop comes back to the current one. With
            // four types at index 2 and index 3 unavailable: 3 is skipped, then 0 is chosen if
            // available.
            int newIndex = controllerIndex;
            do
            {
                if (newIndex >= options_controllerTypes.Length-1)
                    newIndex = 0;
                else
                    newIndex++;
            }
            while (newIndex != controllerIndex && !this.Options_IsControllerAvailable(newIndex));
            App.current.Controls.Controller = options_controllerTypes[newIndex];

            // show active controller graphic
            this.Options_InitControllerOption();
        }

        bool Options_IsControllerAvailable (int index)
        {
            ControllerType ctype = options_controllerTypes[index];
            ControllerOption option = this.Options_ControllerSettings.Where((op) => op.Controller == ctype).FirstOrDefault();
            // A controller type counts as available only if it has a ControllerOption entry whose
            // IsAvailable is true.
            return option != null && option.IsAvailable;
        }

        void Options_InitControllerOption ()
        {
            // Copies the current controller's options graphic and text into the options screen.
            ControllerOption opt = this.Options_ControllerSettings.Where((op) => op.Controller == App.current.Controls.Controller).FirstOrDefault();
            this.Options_controllerGraphic.sprite = opt.OptionsGraphic;
            this.Options_controllerText.text = opt.OptionsText;
        }

        [StoryCue("options", "vibrate", CueType.Enter)]
        void Options_Link_Vibration ()
        {
            this.PlaySound(this.SfxOption);
            
            // Toggles vibration and refreshes the on/off label to match.
            App.current.Controls.VibrateEnabled = ! App.current.Controls.VibrateEnabled;
            this.Options_InitVibrateOption();
            // force a vibration to turn on
            if (App.current.Controls.VibrateEnabled)
                App.current.Controls.Vibrate(0f);
        }

        [StoryCue("options", "sound check", CueType.Enter)]
        [StoryCue("options", "credits", CueType.Enter)]
        void Options_Link_Subscreen ()
        {
            // Both subscreen links only play the submenu sound here; the story handles the passage
            // change.
            this.PlaySound(this.SfxSubmenu);
        }

        void Options_InitVibrateOption ()
        {
            this.Options_vibrateValue.text = App.current.Controls.VibrateEnabled ? "on" : "off";
        }

        public void Options_FestivalClick ()
        {
            // The counter is pre-incremented, so the tenth call toggles festival mode and resets
            // it to 0.
            if (++options_festivalTaps >= options_festivalTapCount)
            {
                options_festivalTaps = 0;
                FestivalMode = !FestivalMode;
                this.Options_FestivalText.text = "festival mode " + (FestivalMode ? "ON" : "OFF");
                
                // Restarting the fade keeps the message up for a full 3 seconds after the latest
                // toggle.
                if (this.options_festivalModeFade != null) options_festivalModeFade.Stop();
                this.Options_FestivalText.gameObject.SetActive(true);
                options_festivalModeFade = this.Timeline(TimelineMode.Update)
                    .Hold(3f)
                    .Do(s => { this.Options_FestivalText.gameObject.SetActive(false); })
                    .Play();
            }
        }

        [StoryCue("options", CueType.Update)]
        void Options_Update ()
        {
            this.ButtonBackTest();
            this.ButtonDefaultTest(this.Options_ControlsButtonActive);
        }

        [StoryCue("options", CueType.Exit)]
        void Options_Exit ()
        {
            // Sends a Controller event only when the controller differs from the one at entry,
            // with the new type and the story variable optionsEntry as the source.
            if (App.current.Controls.Controller != this.options_startController)
            {
                Events.Controller
                    .Param("type", App.current.Controls.Controller.ToString())
                    .Param("source", this.Twine.Vars.optionsEntry)
                    .Send();
            }

            // Stops the festival message fade and hides the options screen.
            if (this.options_festivalModeFade != null) options_festivalModeFade.Stop();
            this.Options_Rect.gameObject.SetActive(false);
        }

        // credits

        [StoryCue("credits", CueType.Enter)]
        IEnumerator Credits_Enter ()
        {
            this.Twine.Pause();
            // Resets to no slide and hides every slide and the back button before the first
            // advance.
            credits_slide = -1;

            for (int i = 0; i < Credits_SlidesContainer.childCount; i++)
                Credits_SlidesContainer.GetChild(i).gameObject.SetActive(false);
            Credits_ButtonBack.gameObject.SetActive(false);
            
            Credits_Rect.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.3f);
            Credits_Advance();
            this.Twine.Resume();
            // The back button is offered only when the story variable creditsEntry is not
            // "endgame".
            this.Credits_ButtonBack.gameObject.SetActive(this.Twine.Vars.creditsEntry != "endgame");
        }

        public void Credits_Advance ()
        {
            // Calls made while the previous pause-and-show step is still running are ignored, so
            // repeated presses cannot skip slides.
            if (credits_fadeTimeline != null && ! credits_fadeTimeline.IsEnded)
                return;

            // Stops the pending automatic advance so a manual advance restarts the
            // SlideAdvanceTime countdown.
            if (credits_advanceTimeline != null) credits_advanceTimeline.Stop();
            credits_fadeTimeline = this.Timeline(TimelineMode.Update);

            // hide the current slide
            if (credits_slide >= 0)
            {
                CanvasGroup slide = Credits_SlidesContainer.GetChild(credits_slide).GetComponent<CanvasGroup>();
                slide.gameObject.SetActive(false); // force off
            }
            
            // advance
            credits_slide++;

            // show the next slide
            if (credits_slide >= Credits_SlidesContainer.childCount)
            {
                // Past the last slide, the story follows "back" after the pause. With 3 slides,
                // the advance from slide 2 sets the index to 3 and ends the credits.
                credits_fadeTimeline.Hold(this.Credits_SlidePauseTime)
                    .Do(s => { this.DoLink("back"); });
            }
            else
            {
                CanvasGroup creditSlide = Credits_SlidesContainer.GetChild(credits_slide).GetComponent<CanvasGroup>();
                // The next slide is shown after SlidePauseTime, and a separate timeline advances
                // again after SlideAdvanceTime counted from the same moment.
                credits_fadeTimeline.Hold(this.Credits_SlidePauseTime)
                    .Do(s => { creditSlide.gameObject.SetActive(true); });

                credits_advanceTimeline = this.Timeline(TimelineMode.Update)
                    .Hold(this.Credits_SlideAdvanceTime)
                    .Do(s => { this.Credits_Advance(); })
                    .Play();
            }
            
            credits_fadeTimeline.Play();
        }
        
        [StoryCue("credits", CueType.Update)]
        void Credits_Update ()
        {
            if (this.Twine.State != StoryState.Idle)
            {
                return;
            }

            // Default focus goes to the back button only when it is shown.
            if (this.Credits_ButtonBack.gameObject.activeSelf)
                this.ButtonDefaultTest(this.Credits_ButtonBack);
            this.ButtonBackTest();
                

            // Submit with nothing focused advances the slideshow by hand.
            if (App.current.Controls.MenuSubmit.WasPressed && this.NoButtonSelected) {
                this.Credits_Advance();
            }
        }

        [StoryCue("credits", CueType.Exit)]
        void Credits_Exit ()
        {
            // Both credit timelines are stopped when leaving the passage before the credits screen
            // is hidden.
            if (credits_advanceTimeline != null) credits_advanceTimeline.Stop();
            if (credits_fadeTimeline != null) credits_fadeTimeline.Stop();
            this.Credits_Rect.gameObject.SetActive(false);
        }
    }
}
