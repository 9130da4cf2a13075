/*
 * Builds the game's three scenes in code and hands them, with the resources loaded by path, to
 * EngineHost. Register must run first: it makes the shared mixer and its groups in static fields
 * that the builders and helpers read, registers the dialog and car pass-by clips, and pairs each
 * scene name with its builder. Each builder makes GameObjects in order, adds components and fills
 * their fields, while small makers (Clip, Curve, Source, Pool, Rect, Label, MakeButton and others)
 * do the repeated parts. Pieces are tied together by strings: sound set names in transitions, wave
 * state names in Game.Waves and the exposed mixer parameter in MixerDip.
 */
using System;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace OblaNia.BlindDrive.Example
{
    /// <summary>
    /// The scenes of the game, made by builder functions as the engine stand-in has no scene files: `app` (App,
    /// input, cameras, Player, the shared menu with its story, dashboard and HUD), `menu` (MenuMain's screens) and
    /// `game` (Game with its wave animator, cars, level story and zones). Every asset is a blank placeholder: clips
    /// have a length and no sound, sprites a name. Objects are made in the order their Updates must run.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Register pairs each of these names with its builder, and a scene is loaded by one of
        /// these strings; the builders themselves do not use them.
        /// </summary>
        public const string AppScene = "app";
        public const string MenuScene = "menu";
        public const string GameScene = "game";

        /// <summary>Chapters of the chapter select, in order: level story passage, title, how it starts.</summary>
        public static readonly (string passage, string title, StoryContinueType type)[] Chapters = {
            ("start", "the tutorial", StoryContinueType.NewGame),
            ("town", "town", StoryContinueType.LevelSelect),
            ("coast", "the coast", StoryContinueType.LevelSelect),
            ("tunnel", "the tunnel", StoryContinueType.LevelSelect),
        };

        /// <summary>Dialog lines of the level story (Resources "sounds/dialog/NAME") and their lengths.</summary>
        public static readonly (string name, float length)[] DialogLines = {
            ("welcome", 6f), ("town", 4f), ("rain", 3f), ("ending", 5f),
        };

        // Assets shared by the scenes (a mixer and its snapshots live outside any scene in the engine).
        static AudioMixer _mixer;
        /// <summary>
        /// Null until Register runs. BuildPlayer, BuildMenuShared, BuildGame, Pool and Snapshot
        /// read them, so a builder called before Register would wire a null mixer and null groups
        /// into its components.
        /// </summary>
        static AudioMixerGroup _uiGroup, _tiresGroup, _wheelGroup, _carsGroup, _dialogGroup;

        /// <summary>Registers the three scene builders and the resources the code loads by path.</summary>
        public static void Register()
        {
            // Each call makes a fresh mixer and fresh groups, so everything built afterwards
            // shares the objects made by the latest Register.
            _mixer = new AudioMixer { name = "master" };
            // ambienceVolume is the name that MixerDip targets in the drive set's Hit transition;
            // it starts at 0 here.
            _mixer.ExposeFloat("ambienceVolume", 0f);
            _mixer.ExposeFloat("engineLowpass", 22000f);
            _uiGroup = new AudioMixerGroup { name = "ui" };
            _tiresGroup = new AudioMixerGroup { name = "tires" };
            _wheelGroup = new AudioMixerGroup { name = "steering wheel" };
            _carsGroup = new AudioMixerGroup { name = "cars" };
            _dialogGroup = new AudioMixerGroup { name = "dialog" };

            // Four dialog clips, each as long as its DialogLines entry: "sounds/dialog/welcome"
            // lasts 6 s and "sounds/dialog/ending" lasts 5 s.
            foreach (var (name, length) in DialogLines)
                EngineHost.RegisterResource("sounds/dialog/" + name, Clip(name, length));
            // Twelve resources: three car kinds, two passes each, and an -L and an -R clip per
            // pass. A clip lasts the kind's approach time plus 1.5 s, so car clips run 4.5 s,
            // truck clips 6 s and motorbike clips 4 s.
            foreach (var car in CarKinds)
                for (int i = 1; i <= 2; i++)
                {
                    // For example, truck pass 2 has the base "truck-pass-2" and is registered at
                    // "sounds/cars/truck-pass-2-L" and "sounds/cars/truck-pass-2-R"; CarClip
                    // builds its paths from the same pieces.
                    var clip = car.name + "-pass-" + i;
                    EngineHost.RegisterResource("sounds/cars/" + clip + "-L", Clip(clip + "-L", car.approach + 1.5f));
                    EngineHost.RegisterResource("sounds/cars/" + clip + "-R", Clip(clip + "-R", car.approach + 1.5f));
                }

            // Only the delegates are stored here; none of the three builders runs inside Register.
            EngineHost.RegisterScene(AppScene, BuildApp);
            EngineHost.RegisterScene(MenuScene, BuildMenu);
            EngineHost.RegisterScene(GameScene, BuildGame);
        }

        // ------------------------------------------------------------------------------------------------------
        // scene "app"
        // ------------------------------------------------------------------------------------------------------

        public static void BuildApp()
        {
            // First, so App.current is there for every Awake of this scene and of the scenes it loads.
            var app = new GameObject("app").AddComponent<App>();

            // ConsoleView reads EventSystem.current from this object to report the selected
            // button.
            var events = new GameObject("eventsystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<InControlInputModule>();

            // camMenu carries the only AudioListener made in this file; camDashboard gets the two
            // image effects instead.
            var camMenu = new GameObject("camMenu").AddComponent<Camera>();
            camMenu.gameObject.AddComponent<AudioListener>();
            var camDashboard = new GameObject("camDashboard").AddComponent<Camera>();
            camDashboard.gameObject.AddComponent<VignetteAndChromaticAberration>();
            camDashboard.gameObject.AddComponent<Twirl>();
            app.camMenu = camMenu;
            app.camDashboard = camDashboard;

            // The player lives beside the App: the title switches its sound set before any game is loaded. Made
            // before the menu's story (whose cues follow `crash`) and before every object of scene `game`, so its
            // Update sees Hit and Crashing before Game.Update moves the state on.
            BuildPlayer();

            // The shared menu: its story and the screens used in game (in-game, pause, crash, options, credits).
            var canvas = UiRoot("menu-shared");
            // Both menu components sit on the menu-shared canvas. app.Menu points at the
            // MenuShared one, and ConsoleView reads the menu story through it as
            // App.current.Menu.Twine.
            canvas.gameObject.AddComponent<BlindDriveMenu>();
            var menu = canvas.gameObject.AddComponent<MenuShared>();
            app.Menu = menu;
            BuildMenuShared(menu, canvas);

            // The dashboard is built before the HUD because BuildHud takes its Animator from the
            // dashboard.
            app.layoutDashboard = BuildDashboard();
            BuildHud(app.layoutDashboard);
        }

        static void BuildPlayer()
        {
            var go = new GameObject("player");
            var player = go.AddComponent<Player>();
            // The player's sources and pools all hang under one sfx child. The sources made with a
            // null clip get no clip from this method.
            var sfx = Child("sfx", go.transform);

            Source("sfxEngineLoop", sfx, null, loop: true);
            Source("sfxDriveAmbLoop", sfx, null, loop: true);
            Source("sfxDamageLoop", sfx, null, loop: true);
            Source("sfxCrash", sfx, null);
            // The heartbeat is the only sfx source given a clip here; like every Source, it does
            // not play on awake.
            Source("sfxHeart", sfx, Clip("heartbeat", 4f));
            // Four mono pools and one stereo pool (poolTires), each holding Pool's default of 4
            // channels.
            foreach (var pool in new[] { "poolEngineTrans", "poolDriveAmbTrans", "poolSteeringWheel", "poolDamageTrans" })
                Pool(pool, sfx, stereo: false);
            Pool("poolTires", sfx, stereo: true);

            // The shoulder loop is a pair of looping children named L and R. ConsoleView reports
            // such a pair once, through the L source, under the parent's name, and cuts the -L
            // suffix from the clip name, so a start prints as "shoulder: shoulder-rumble (loop)".
            var shoulder = Child("shoulder", go.transform);
            Source("L", shoulder, Clip("shoulder-rumble-L", 2f), loop: true);
            Source("R", shoulder, Clip("shoulder-rumble-R", 2f), loop: true);
            player.ShoulderLoopChannel = shoulder;

            player.SteerForce = 60f;
            player.SteerDrag = 8f;
            player.SteerAcceleration = 0f;
            // Each threshold pair keeps In above Out: 0.5 over 0.3 for the defaults, and 0.25 over
            // 0.15 for the tilt entry below.
            player.DefaultSteerThresholdIn = 0.5f;
            player.DefaultSteerThresholdOut = 0.3f;
            player.SteerThresholds = new[] {
                new SteerThreshold { ControllerType = ControllerType.Tilt, In = 0.25f, Out = 0.15f, Max = 1f },
            };
            player.SteeringWheelMixerGroup = _wheelGroup;
            player.TiresMixerGroup = _tiresGroup;
            // Skid volumes come in min/max pairs, each min below its max: the side pair runs from
            // 0.3 to 1 and the back pair from 0.2 to 0.8.
            player.SkidApproachLimit = 1f;
            player.SkidSideVolumeMin = 0.3f;
            player.SkidSideVolumeMax = 1f;
            player.SkidBackHoldLimit = 3f;
            player.SkidBackVolumeMin = 0.2f;
            player.SkidBackVolumeMax = 0.8f;
            player.ShoulderFadeInDelay = 2f;
            player.ShoulderFadeInTime = 0.2f;
            player.ShoulderFadeOutTime = 0.2f;

            // Curve takes (time, value) pairs. Over its TotalTime of 1, steerSide's road position
            // goes through 0 at 0, 0.8 at 0.5 and 1 at 1; both of steerBack's keys are 0.
            var steerSide = new SteerBehavior { IsEnabled = true, TotalTime = 1f, RoadPosition = Curve(0f, 0f, 0.5f, 0.8f, 1f, 1f) };
            var steerBack = new SteerBehavior { IsEnabled = true, TotalTime = 1f, RoadPosition = Curve(0f, 0f, 1f, 0f) };

            // Drive is the level's sound set: engine, road, damage by hits, crash, hit and steering transitions.
            var drive = new PlayerSoundSet {
                Name = "default",
                Speed = 80f,
                EngineLoop = Clip("engine-loop", 4f),
                DriveAmbienceLoop = Clip("road-loop", 6f),
                // Index = hits: no damage sound before the first hit.
                DamageLoops = new AudioClip[] { null, Clip("damage-rattle-loop", 3f), Clip("damage-grind-loop", 3f) },
                Crash = Clip("crash", 3f),
                Hit = new TransitionSoundSet {
                    Name = "hit",
                    Engine = PitchDip(1.2f),
                    DriveAmbience = MixerDip("ambienceVolume", 1.2f),
                    Damage = new[] { NoTransition(), ClipTrans(0.1f, 0.5f, Clip("hit-impact-1", 1.5f)), ClipTrans(0.1f, 0.5f, Clip("hit-impact-2", 1.5f)) },
                    SpeedTransition = SpeedTransitionType.Relative,
                    SpeedCurve = Curve(0f, 1f, 0.3f, 0.6f, 1f, 1f),
                },
                SteerSide = new TransitionSoundSet {
                    Name = "steer side",
                    SteeringWheel = ClipTrans(0f, 0f, Clip("wheel-turn", 0.6f)),
                    Tires = StereoTrans(0.1f, 0.3f, StereoClip("tires-skid", 1f)),
                },
                SteerBack = new TransitionSoundSet {
                    Name = "steer back",
                    SteeringWheel = ClipTrans(0f, 0f, Clip("wheel-return", 0.6f)),
                    Tires = StereoTrans(0.1f, 0.3f, StereoClip("tires-back", 0.8f)),
                },
                SteerSideBehavior = steerSide,
                SteerBackBehavior = steerBack,
            };
            // Idle: the menus' engine, and the end of the level. No damage loops: it plays with no game loaded.
            var idle = new PlayerSoundSet {
                Name = "idle",
                Speed = 0f,
                EngineLoop = Clip("engine-idle", 3f),
                DamageLoops = new AudioClip[0],
                Crash = Clip("engine-off", 2f),
            };
            // Drive is listed first and idle second. In drive, DamageLoops and Hit.Damage each
            // hold three entries, and the first is empty (a null clip, NoTransition). Idle's
            // DamageLoops is an empty array, not null.
            player.DefaultSoundSets = new[] { drive, idle };
            // A transition From the current set is looked for first, then the first one To the new set.
            player.Transitions = new[] {
                new TransitionSoundSet {
                    // To and From hold the Name strings of the sets above ("default" for drive,
                    // "idle" for idle), so renaming a set means renaming it here too. The
                    // SpeedStart 0 and SpeedEnd 80 of "idle to drive" equal idle's and drive's
                    // Speed.
                    Name = "to drive", To = "default",
                    Engine = ClipTrans(0.3f, 0.3f, Clip("gear-shift", 1.5f)),
                    DriveAmbience = ClipTrans(0.3f, 0.3f, Clip("road-in", 2f)),
                },
                new TransitionSoundSet {
                    Name = "idle to drive", From = "idle", To = "default",
                    Engine = ClipTrans(0.5f, 1f, Clip("engine-rev-up", 3f)),
                    DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("road-in", 2f)),
                    SpeedTransition = SpeedTransitionType.Absolute, SpeedStart = 0f, SpeedEnd = 80f,
                    SpeedCurve = Curve(0f, 0f, 1f, 1f),
                },
                new TransitionSoundSet {
                    Name = "to idle", To = "idle",
                    Engine = ClipTrans(0.3f, 0.5f, Clip("engine-settle", 2f)),
                },
            };
        }

        /// <summary>
        /// Fills MenuShared with the in-game, pause, crash, options and credits screens, each a
        /// full-size rect under the shared canvas. Most buttons pass a link name to menu.DoLink; a
        /// few call a MenuShared method directly.
        /// </summary>
        static void BuildMenuShared(MenuShared menu, RectTransform canvas)
        {
            // A single non-looping UI source routed to the ui group. The Sfx clips below are only
            // stored in fields.
            menu.UiAudio = Source("ui-audio", canvas, null);
            menu.UiAudio.outputAudioMixerGroup = _uiGroup;
            menu.SfxSelect = Clip("ui-select", 0.3f);
            menu.SfxStartGame = Clip("ui-start-game", 1f);
            menu.SfxSubmenu = Clip("ui-submenu", 0.3f);
            menu.SfxBack = Clip("ui-back", 0.3f);
            menu.SfxPause = Clip("ui-pause", 0.4f);
            menu.SfxOption = Clip("ui-option", 0.3f);
            menu.SfxNavigate = Clip("ui-navigate", 0.15f);

            menu.DashboardBackground = Rect("dashboard-background", canvas).gameObject.AddComponent<CanvasGroup>();

            // in game
            var inGame = Rect("ingame", canvas);
            menu.InGame_Rect = inGame;
            // Skip and pause sit in the top corners (x -200 and 200, y 200). For each one,
            // MenuShared keeps a CanvasGroup rather than the Button.
            var skip = MakeButton("skip", inGame, "skip", -200, 200, menu.InGame_DialogSkip);
            menu.InGame_SkipButton = skip.gameObject.AddComponent<CanvasGroup>();
            var pause = MakeButton("pause", inGame, "pause", 200, 200, () => menu.DoLink("pause"));
            menu.InGame_PauseButton = pause.gameObject.AddComponent<CanvasGroup>();
            // Three overlays, at x 0, -200 and 200. Only the two side overlays get the
            // side-highlight Image on the overlay object itself.
            menu.InGame_TutorialOverlayMid = TutorialOverlay("tutorial-mid", inGame, 0, sideImage: false);
            menu.InGame_TutorialOverlayLeft = TutorialOverlay("tutorial-left", inGame, -200, sideImage: true);
            menu.InGame_TutorialOverlayRight = TutorialOverlay("tutorial-right", inGame, 200, sideImage: true);

            // pause: all its children are switched on and off together
            var pauseRect = Rect("pause", canvas);
            menu.Pause_Rect = pauseRect;
            menu.Pause_ButtonResume = MakeButton("resume", pauseRect, "resume", 0, 40, () => menu.DoLink("resume"));
            menu.Pause_ButtonOptions = MakeButton("options", pauseRect, "options", 0, 0, () => menu.DoLink("options"));
            // The exit button is kept in no field; its only wiring is the link to "exit game".
            MakeButton("exit", pauseRect, "exit game", 0, -40, () => menu.DoLink("exit game"));

            // crash and the end of the game
            var crash = Rect("crash", canvas);
            menu.Crash_Rect = crash;
            // contents sits 80 above the crash rect's centre and carries the CanvasGroup. The
            // retry, continue and exit buttons are children of crash, not of contents.
            var contents = Rect("contents", crash, 0, 80);
            menu.Crash_Contents = contents.gameObject.AddComponent<CanvasGroup>();
            var values = Rect("values", contents);
            values.gameObject.AddComponent<HorizontalLayoutGroup>();
            // ConsoleView prints a label whose object name ends in -label, such as distance-label,
            // as just its quoted text. Value labels print with their name, as distance: "...", and
            // are skipped while their text is empty.
            Label("distance-label", values, "distance", -150, 0);
            menu.Crash_DistanceValue = Label("distance", values, "", -50, 0);
            Label("points-label", values, "points", 50, 0);
            menu.Crash_PointsValue = Label("points", values, "", 150, 0);
            // Standard .NET formats: 1.23456 shows as "1.235 km", and 42 as "42".
            menu.Crash_DistanceFormat = "{0:0.000} km";
            menu.Crash_PointsFormat = "{0}";
            menu.Crash_ButtonContinue = MakeButton("retry", crash, "retry", 0, 0, () => menu.DoLink("retry"));
            // Crash_ButtonEnd is labelled continue and links to credits.
            menu.Crash_ButtonEnd = MakeButton("end", crash, "continue", 0, -40, () => menu.DoLink("credits"));
            menu.Crash_ButtonExit = MakeButton("exit", crash, "exit game", 0, -80, () => menu.DoLink("exit game"));

            // options
            var options = Rect("options", canvas);
            menu.Options_Rect = options;
            Label("title", options, "options", 0, 200);
            // The two controls buttons share the spot (0, 120): the active one links to controls
            // and the passive one to controller.
            menu.Options_ControlsButtonActive = MakeButton("controls", options, "controls", 0, 120, () => menu.DoLink("controls"));
            menu.Options_ControlsButtonPassive = MakeButton("controls-passive", options, "controls", 0, 120, () => menu.DoLink("controller"));
            menu.Options_controllerGraphic = Rect("controller-graphic", options, 150, 140).gameObject.AddComponent<Image>();
            menu.Options_controllerText = Label("controller-text", options, "", 150, 120);
            menu.Options_VibrateButton = MakeButton("vibrate", options, "vibrate", 0, 80, () => menu.DoLink("vibrate"));
            menu.Options_vibrateValue = Label("vibrate-value", options, "", 150, 80);
            menu.Options_SoundcheckButton = MakeButton("soundcheck", options, "sound check", 0, 40, () => menu.DoLink("sound check"));
            menu.Options_CreditsButton = MakeButton("credits", options, "credits", 0, 0, () => menu.DoLink("credits"));
            menu.Options_BackButton = MakeButton("back", options, "back", 0, -40, () => menu.DoLink("back"));
            // The logo button calls Options_FestivalClick directly rather than following a link;
            // the text below it starts empty.
            menu.Options_FestivalButton = MakeButton("logo", options, "OblaNia", 0, -200, menu.Options_FestivalClick);
            menu.Options_FestivalText = Label("festival-text", options, "", 0, -240);
            menu.Options_ControllerSettings = new[] {
                new ControllerOption {
                    // Both options are flagged Platform.Mobile. Keyboard sets a visible side
                    // overlay with no flip, while tilt uses the middle overlay with a flipped
                    // image.
                    Controller = ControllerType.Keyboard,
                    Platform = Platform.Mobile,
                    OptionsGraphic = new Sprite { name = "options-keyboard" },
                    OptionsText = "arrow keys",
                    TutorialIdleGraphic = new Sprite { name = "tutorial-keys-idle" },
                    TutorialSteerGraphic = new Sprite { name = "tutorial-keys-steer" },
                    TutorialText = "hold the arrow key away from the car",
                    TutorialOverlayMid = false,
                    TutorialFlipImage = false,
                    TutorialOverlaySideVisible = true,
                    ChoiceGraphic = new Sprite { name = "choice-keyboard" },
                    ChoiceText = "arrow keys",
                },
                new ControllerOption {
                    Controller = ControllerType.Tilt,
                    Platform = Platform.Mobile,
                    OptionsGraphic = new Sprite { name = "options-tilt" },
                    OptionsText = "tilt",
                    TutorialIdleGraphic = new Sprite { name = "tutorial-tilt-idle" },
                    TutorialSteerGraphic = new Sprite { name = "tutorial-tilt-steer" },
                    TutorialText = "tilt away from the car",
                    TutorialOverlayMid = true,
                    TutorialFlipImage = true,
                    ChoiceGraphic = new Sprite { name = "choice-tilt" },
                    ChoiceText = "tilt the device",
                },
            };

            // credits: slides shown one after another, any tap advances
            var credits = Rect("credits", canvas);
            menu.Credits_Rect = credits;
            // The next button's label is empty, so ConsoleView's HasLabel leaves it out of the
            // printed buttons and out of Tab's pointer targets; a click calls Credits_Advance.
            MakeButton("next", credits, "", 0, 0, menu.Credits_Advance);
            var slides = Rect("slides", credits, 0, 100);
            menu.Credits_SlidesContainer = slides;
            // Three slides, slide1 to slide3, each a rect with a CanvasGroup and a child label
            // named text. ConsoleView names a plain text by its parent, so each slide prints as
            // slide1, slide2 or slide3 followed by its text.
            string[] slideTexts = { "Blind Drive - a game by OblaNia", "sound design and music: OblaNia", "thank you for playing" };
            for (int i = 0; i < slideTexts.Length; i++)
            {
                var slide = Rect("slide" + (i + 1), slides);
                slide.gameObject.AddComponent<CanvasGroup>();
                Label("text", slide, slideTexts[i], 0, 0);
            }
            menu.Credits_ButtonBack = MakeButton("back", credits, "back", 0, -200, () => menu.DoLink("back"));
        }

        /// <summary>
        /// Makes one tutorial overlay at x, with a child Image rect and an empty text label 60
        /// below it, and returns the overlay's CanvasGroup, which is what MenuShared stores.
        /// </summary>
        static CanvasGroup TutorialOverlay(string name, RectTransform parent, float x, bool sideImage)
        {
            var overlay = Rect(name, parent, x, 0);
            var group = overlay.gameObject.AddComponent<CanvasGroup>();
            if (sideImage) overlay.gameObject.AddComponent<Image>().sprite = new Sprite { name = "side-highlight" };
            Rect("Image", overlay).gameObject.AddComponent<Image>();
            Label("text", overlay, "", 0, -60);
            return group;
        }

        /// <summary>
        /// Builds the dashboard canvas: the road screen, the steering display and the lane lights,
        /// each a rect with its UI component and tuning. It ends with the Animator, which BuildHud
        /// later looks up, and GameStateAnimator.
        /// </summary>
        static RectTransform BuildDashboard()
        {
            var dashboard = UiRoot("dashboard");

            var screen = Rect("screen", dashboard, 0, 100, 400, 200);
            var screenUi = screen.gameObject.AddComponent<ScreenUI>();
            screenUi.RoadOffset = 40f;
            screenUi.RoadJitter = 2f;
            screenUi.RoadJitterCurve = Curve(0f, 0f, 1f, 1f);
            // Four points each in HitJitter here and in JitterPerHit below, starting at (0, 0) and
            // rising with each entry.
            screenUi.HitJitter = new[] { new Vector2(0f, 0f), new Vector2(8f, 0f), new Vector2(12f, 1f), new Vector2(16f, 2f) };
            screenUi.HitDecayTime = 1f;
            screenUi.HitDecayCurve = Curve(0f, 0f, 1f, 1f);
            screenUi.JitterGain = 0.2f;

            var steering = Rect("steering", dashboard, 0, -100, 300, 100);
            var steeringUi = steering.gameObject.AddComponent<SteeringUI>();
            steeringUi.SteerOffsetMax = 30f;
            steeringUi.SteerJitterMax = 2f;
            steeringUi.SteerSideCurve = Curve(0f, 0f, 1f, 1f);
            steeringUi.SteerCenterCurve = Curve(0f, 0f, 1f, 1f);
            steeringUi.SteerJitterCurve = Curve(0f, 0f, 1f, 1f);
            steeringUi.SteerSideDelay = 0.1f;
            steeringUi.SteerSideTime = 0.4f;
            steeringUi.SteerCenterDelay = 0.1f;
            steeringUi.SteerCenterTime = 0.6f;
            steeringUi.JitterPerHit = new[] { new Vector2(0f, 0f), new Vector2(6f, 0f), new Vector2(10f, 1f), new Vector2(14f, 2f) };
            steeringUi.JitterDecayTime = 1f;
            steeringUi.JitterDecayCurve = Curve(0f, 0f, 1f, 1f);
            steeringUi.JitterGain = 0.1f;

            // Lane lights: six elements, the one beyond the container's width is hidden, five remain.
            var lanes = Rect("lanes", dashboard, 0, -180, 220, 20);
            var controllerUi = lanes.gameObject.AddComponent<ControllerUI>();
            var elements = Rect("elements", lanes, 0, 0, 220, 20);
            // Elements sit 50 apart from x 0 to 250 and are each 20 wide. lane4 spans 200 to 220
            // and just fits the 220-wide container; lane5 starts at 250, beyond it.
            for (int i = 0; i < 6; i++)
                Rect("lane" + i, elements, i * 50f, 0, 20, 20).gameObject.AddComponent<Image>();
            controllerUi.ElementContainer = elements;
            // Falloff passes through 1 at 0, 0.2 at 0.5 and 0 at 1.
            controllerUi.Falloff = Curve(0f, 1f, 0.5f, 0.2f, 1f, 0f);
            controllerUi.ChangeLaneTime = 0.3f;
            controllerUi.ChangeLaneCurve = Curve(0f, 0f, 1f, 1f);
            controllerUi.Gain = 0f;

            // The dashboard's animator follows the game state and plays the checkpoint animation.
            var animator = dashboard.gameObject.AddComponent<Animator>();
            animator.AddState("default", 1f);
            animator.AddState("checkpoint", 1.5f);
            dashboard.gameObject.AddComponent<GameStateAnimator>();
            return dashboard;
        }

        static void BuildHud(RectTransform dashboard)
        {
            // The HUD stays active (its Start must run before the first game loads); it shows nothing without a game.
            var hud = UiRoot("hud");
            var hudUi = hud.gameObject.AddComponent<HudUI>();
            hudUi.DashboardAnimator = dashboard.GetComponent<Animator>();
            // The HUD labels start empty. ConsoleView skips every text under HudUI and instead
            // prints its own HUD line built from Game.
            hudUi.PointsValue = Label("points", hud, "", -150, 250);
            hudUi.PointsFormat = "{0} points";
            hudUi.DistanceValue = Label("distance", hud, "", 150, 250);
            // Takes two arguments: with 12 and 3 it reads "12.3 km".
            hudUi.DistanceFormat = "{0}.{1} km";
            var lives = Rect("lives", hud, 0, 250);
            // Three life images, 30 apart; BuildGame sets Game.MaxHits to the same count.
            for (int i = 0; i < 3; i++)
                Rect("life" + (i + 1), lives, i * 30f, 0, 24, 24).gameObject.AddComponent<Image>();
            hudUi.LifeContainer = lives;
            hudUi.LifeFull = new Sprite { name = "life-full" };
            hudUi.LifeEmpty = new Sprite { name = "life-empty" };
        }

        // ------------------------------------------------------------------------------------------------------
        // scene "menu"
        // ------------------------------------------------------------------------------------------------------

        public static void BuildMenu()
        {
            // Every screen of the main menu is a full-size rect under this one canvas, and
            // MenuMain holds its parts in fields.
            var canvas = UiRoot("menu-main");
            var main = canvas.gameObject.AddComponent<MenuMain>();

            var background = Rect("background", canvas);
            main.MenuBackground = background.gameObject.AddComponent<CanvasGroup>();
            var foreground = Rect("foreground", canvas);
            main.MenuForeground = foreground.gameObject.AddComponent<CanvasGroup>();
            // MenuEffects lists just the vignette effect added to the foreground rect.
            main.MenuEffects = new MonoBehaviour[] { foreground.gameObject.AddComponent<VignetteAndChromaticAberration>() };

            main.Splash_Rect = Rect("splash", canvas);
            Label("text", main.Splash_Rect, "OblaNia presents", 0, 0);

            // sound check: the whole screen is a button (continue), lines of text, the left/right answer buttons
            var soundcheck = Rect("soundcheck", canvas);
            main.Soundcheck_Rect = soundcheck;
            // The soundcheck rect is itself a Button. None of its direct children carries a text
            // (its labels sit two levels down), so ConsoleView's HasLabel leaves it out of the
            // printed buttons.
            soundcheck.gameObject.AddComponent<Button>().onClick.AddListener(() => main.DoLink("continue"));
            var text = Rect("text", soundcheck, 0, 100);
            // Four empty lines, 30 apart, from line1 at y -30 down to line4 at -120 inside text.
            for (int i = 1; i <= 4; i++) Label("line" + i, text, "", 0, -30f * i);
            var testButtons = Rect("test-buttons", soundcheck, 0, -60);
            MakeButton("left", testButtons, "left", -100, 0, main.Soundcheck_TestButtonLeft);
            MakeButton("right", testButtons, "right", 100, 0, main.Soundcheck_TestButtonRight);
            main.Soundcheck_ButtonContinue = MakeButton("continue", soundcheck, "continue", 0, -120, () => main.DoLink("continue"));
            main.Soundcheck_ButtonSkip = MakeButton("skip", soundcheck, "skip", 0, -160, () => main.DoLink("skip"));
            // The fly buzzes on the left, the side the test counts as correct.
            main.Soundcheck_ChannelFlyLoop = Source("fly", soundcheck, Clip("fly-loop", 2f), loop: true);
            // With pan -1, ConsoleView's Side prints "(from the left)" for the fly, because its
            // source is not named L and the pan is not flipped.
            main.Soundcheck_ChannelFlyLoop.panStereo = -1f;
            main.Soundcheck_ChannelReaction = Source("reaction", soundcheck, null);
            main.Soundcheck_SfxCorrect = Clip("soundcheck-correct", 0.6f);
            main.Soundcheck_SfxWrong = Clip("soundcheck-wrong", 0.6f);

            main.Title_Rect = Rect("title", canvas);
            // Title_Text stores the label's GameObject, not the TextMeshProUGUI.
            main.Title_Text = Label("text", main.Title_Rect, "BLIND DRIVE", 0, 0).gameObject;
            main.Title_StartDelay = 1.25f;

            // main menu
            var mainRect = Rect("main", canvas);
            main.MainMenu_Rect = mainRect;
            // With 7 and 4.26, these formats read "best: 7 points" and "best: 4.3 km".
            main.MainMenu_BestPointsField = Label("best-points", mainRect, "", -100, 200);
            main.MainMenu_BestPointsFormat = "best: {0} points";
            main.MainMenu_BestDistanceField = Label("best-distance", mainRect, "", 100, 200);
            main.MainMenu_BestDistanceFormat = "best: {0:0.0} km";
            // Five main-menu buttons, 40 apart from y 120 down to -40; the chapters and options
            // buttons are kept in no field.
            main.MainMenu_ButtonResume = MakeButton("resume", mainRect, "continue", 0, 120, () => main.DoLink("resume"));
            main.MainMenu_ButtonNewGame = MakeButton("newgame", mainRect, "start new game", 0, 80, () => main.DoLink("newgame"));
            MakeButton("chapters", mainRect, "choose chapter", 0, 40, () => main.DoLink("chapters"));
            MakeButton("options", mainRect, "options", 0, 0, () => main.DoLink("options"));
            main.MainMenu_ButtonQuit = MakeButton("quit", mainRect, "quit", 0, -40, () => main.DoLink("quit"));
            // A desktop-only button: not flagged Mobile, so it is switched off (the menu hides it too).
            main.MainMenu_ButtonQuit.gameObject.AddComponent<PlatformSpecific>().Platform = 0;

            // controller choice: one button per available option, made from the prefab
            var controller = Rect("controller", canvas);
            main.Controller_Rect = controller;
            main.Controller_Title = Label("title", controller, "", 0, 200);
            main.Controller_ChoiceArea = Rect("choices", controller, 0, 60, 400, 100);
            main.Controller_ChoiceArea.gameObject.AddComponent<HorizontalLayoutGroup>();
            main.Controller_ContinueButton = MakeButton("continue", controller, "continue", 0, -100, () => main.DoLink("continue"));
            main.Controller_BackButton = MakeButton("back", controller, "back", 0, -140, () => main.DoLink("back"));
            main.Controller_ChoicePrefab = ChoicePrefab();

            // chapter select
            var chapters = Rect("chapters-screen", canvas);
            main.Chapters_Rect = chapters;
            Label("title", chapters, "choose chapter", 0, 200);
            var list = Rect("chapters", chapters, 0, 120);
            // One button per Chapters entry, 40 apart starting at y 0, so with four entries the
            // last sits at -120 inside the list. Each gets a null onClick and a ChapterLink
            // holding the entry's passage, title and continue type.
            for (int i = 0; i < Chapters.Length; i++)
            {
                var button = MakeButton("chapter" + (i + 1), list, Chapters[i].title, 0, -40f * i, null);
                button.gameObject.AddComponent<CanvasGroup>();
                var link = button.gameObject.AddComponent<ChapterLink>();
                link.PassageName = Chapters[i].passage;
                link.ChapterTitle = Chapters[i].title;
                link.ContinueType = Chapters[i].type;
            }
            // Like the chapter buttons, the star button gets no click listener here.
            main.Chapters_CheatButton = MakeButton("star", chapters, "*", 200, 200, null);
            MakeButton("back", chapters, "back", 0, -200, () => main.DoLink("back"));
        }

        /// <summary>
        /// Builds the controller-choice prefab: a 120x80 rect with an image, two labels at the same
        /// spot and the button components. The returned Button sits on the prefab's root.
        /// </summary>
        static Button ChoicePrefab()
        {
            var prefab = EngineHost.CreatePrefab("controller-choice");
            // Added before the next line, because the cast there needs the root's transform to be
            // a RectTransform.
            prefab.AddComponent<RectTransform>();
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(120, 80);
            Rect("image", prefab.transform, 0, 10, 60, 40).gameObject.AddComponent<Image>();
            // active-text comes before passive-text among the children, so ConsoleView's LabelText
            // reads active-text while it is active and falls back to passive-text only when it is
            // not.
            Label("active-text", prefab.transform, "", 0, -30);
            Label("passive-text", prefab.transform, "", 0, -30);
            var button = prefab.AddComponent<Button>();
            prefab.AddComponent<ButtonSfx>();
            prefab.AddComponent<HighlightFix>();
            return button;
        }

        // ------------------------------------------------------------------------------------------------------
        // scene "game"
        // ------------------------------------------------------------------------------------------------------

        static readonly (string name, float approach)[] CarKinds = { ("car", 3f), ("truck", 4.5f), ("motorbike", 2.5f) };

        /// <summary>
        /// Builds the level: the Game object with its wave Animator and its cars, sfx and story
        /// children, then the car prefabs and wave states, and finally the zones as a separate
        /// root.
        /// </summary>
        public static void BuildGame()
        {
            // Game first, then what lives below it (cars, the level story), then the zones.
            var go = new GameObject("game");
            // The Animator on the same object as Game is the wave sequencer that the code below
            // fills with states.
            var waves = go.AddComponent<Animator>();
            var game = go.AddComponent<Game>();

            var cars = Child("cars", go.transform);
            game.CarContainer = cars;
            var sfx = Child("sfx", go.transform);
            game.LifeSfxChannel = Source("sfxLife", sfx, Clip("extra-life", 1f));
            // Mono and stereo car pools; the stereo pool is raised from Pool's 4 channels to 6.
            game.CarSfxPool = Pool("poolCars", sfx, stereo: false);
            game.CarSfxPoolStereo = Pool("poolCarsStereo", sfx, stereo: true);
            game.CarSfxPoolStereo.PoolSize = 6;

            game.Mixer = _mixer;
            game.DefaultMixerSnapshot = Snapshot("default");
            game.GodMode = false;
            // Each car kind's approach time (2.5, 3 and 4.5 s) lies inside this range of 2 to 5 s.
            game.CarApproachTime = new Vector2(2f, 5f);
            game.CarFrequency = 3.5f;
            game.CarFreqModifier = 1f;
            game.CarFreqGlobalModifier = 0f;
            game.CarBufferTime = 5f;
            game.HitPauseTime = 3f;
            // Three hits, matching the three life images in BuildHud and the three DamageLoops
            // entries of the drive set.
            game.MaxHits = 3;
            game.PointsPerLife = 5;
            game.CrashVibrateDelay = 0.2f;
            game.CrashStopDelay = 0.2f;
            // With 2.5, the crash text reads "You crashed after 2.500 km.".
            game.TextTemplateCrash = "You crashed after {0:0.000} km.";
            game.TextTemplateEnding = "You made it.";

            // Car prefabs: each plays one of its two stereo pass-by recordings (loaded from Resources).
            var prefabs = new Car[CarKinds.Length];
            for (int i = 0; i < CarKinds.Length; i++)
            {
                // Each prefab is named after its kind and gets the kind's approach time, 1 point,
                // the cars group and its two pass recordings.
                var prefab = EngineHost.CreatePrefab(CarKinds[i].name);
                var car = prefab.AddComponent<Car>();
                car.ApproachTime = CarKinds[i].approach;
                car.Points = 1;
                car.MixerGroup = _carsGroup;
                car.DriveClips = new[] { CarClip(CarKinds[i].name, 1), CarClip(CarKinds[i].name, 2) };
                prefabs[i] = car;
            }
            // Unpacked by index, so CarKinds must stay in the order car, truck, motorbike.
            Car carPrefab = prefabs[0], truck = prefabs[1], motorbike = prefabs[2];
            // Two weighted groups: cars and trucks at weight 3, motorbikes at weight 1.
            game.DefaultCarGroups = new[] {
                new CarGroup { Weight = 3f, Prefabs = new[] { carPrefab, truck } },
                new CarGroup { Weight = 1f, Prefabs = new[] { motorbike } },
            };

            // The wave sequencer: `default` (no wave) and the waves, each setting the traffic while it plays.
            waves.exitBool = Game.WaveSkipSwitch;
            // game.Waves names these states by string, so renaming a state must change both
            // places. Each wave is added with 30 as its second argument and with its own Wave
            // settings.
            waves.AddState("default", 1f);
            // The calm wave has a longer car buffer (6) and a frequency modifier of +2, and only
            // cars and trucks in its single group.
            waves.AddState("wave-calm", 30f, new Wave {
                CarBufferTime = 6f, HitPauseTime = 3f, CarFreqModifier = 2f,
                CarGroups = new[] { new CarGroup { Weight = 1f, Prefabs = new[] { carPrefab, truck } } },
            });
            // The busy wave has a car buffer of 4, a hit pause of 2 and a modifier of -1; its
            // groups weigh cars at 2 and motorbikes at 1.
            waves.AddState("wave-busy", 30f, new Wave {
                CarBufferTime = 4f, HitPauseTime = 2f, CarFreqModifier = -1f,
                CarGroups = new[] {
                    new CarGroup { Weight = 2f, Prefabs = new[] { carPrefab } },
                    new CarGroup { Weight = 1f, Prefabs = new[] { motorbike } },
                },
            });
            game.Waves = new[] { "wave-calm", "wave-busy" };

            // The level story and its player, on a child of the Game object.
            var story = Child("story", go.transform);
            // LevelStory and StoryManager share the story child. ConsoleView reads the level
            // passage through Game.current.StoryManager.Story.
            story.gameObject.AddComponent<LevelStory>();
            var manager = story.gameObject.AddComponent<StoryManager>();
            // Dialog plays through a mono pool named dialog under the story child, and
            // StoryManager also holds the dialog group.
            manager.DialogChannelPool = Pool("dialog", story, stereo: false);
            manager.DialogMixerGroup = _dialogGroup;

            BuildZones();
        }

        static AudioClipStereoRef CarClip(string car, int n)
        {
            // Pass 1 gives "sounds/cars/car-pass-1-L", the same path Register used. Any other n
            // gives the registered name plus ".wav", for example "sounds/cars/car-pass-2-L.wav".
            var path = "sounds/cars/" + car + "-pass-" + n;
            // The second recording is named with its file extension, as assets are referred to in the project.
            return n == 1
                ? new AudioClipStereoRef { L = path + "-L", R = path + "-R" }
                : new AudioClipStereoRef { L = path + "-L.wav", R = path + "-R.wav" };
        }

        /// <summary>
        /// Every zone goes under one new root named zones, outside the game object. Each zone gets
        /// its sources as children, its clips and sound sets as fields, and snapshots on the shared
        /// mixer.
        /// </summary>
        static void BuildZones()
        {
            var zones = new GameObject("zones").transform;

            // Dirt has in, loop and out ambience children. Its gravel transitions take speed from
            // 80 to 50 going in and from 50 back to 80 going out, matching drive's Speed and the
            // dirt set's Speed.
            var dirt = Child("dirt", zones).gameObject.AddComponent<DirtZone>();
            Source("sfxAmbIn", dirt.transform, Clip("dirt-ambience-in", 4f));
            Source("sfxAmbLoop", dirt.transform, Clip("dirt-ambience-loop", 6f), loop: true);
            Source("sfxAmbOut", dirt.transform, Clip("dirt-ambience-out", 3f));
            dirt.AmbientLoopDelay = 3.5f;
            dirt.AmbientTransitionOutDelay = 1f;
            dirt.PlayerSounds = new PlayerSoundSet { Name = "dirt", Speed = 50f, DriveAmbienceLoop = Clip("gravel-loop", 5f) };
            dirt.PlayerTransitionIn = new TransitionSoundSet {
                Name = "onto gravel", DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("gravel-in", 2f)),
                SpeedTransition = SpeedTransitionType.Absolute, SpeedStart = 80f, SpeedEnd = 50f, SpeedCurve = Curve(0f, 0f, 1f, 1f),
            };
            dirt.PlayerTransitionOut = new TransitionSoundSet {
                Name = "off gravel", DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("gravel-out", 2f)),
                SpeedTransition = SpeedTransitionType.Absolute, SpeedStart = 50f, SpeedEnd = 80f, SpeedCurve = Curve(0f, 0f, 1f, 1f),
            };
            dirt.PlayerTransitionDelayIn = 1f;
            dirt.PlayerTransitionDelayOut = 1f;
            dirt.MixerSnapshot = Snapshot("dirt");
            dirt.MixerSnapshotDelayIn = 0.5f;
            dirt.MixerSnapshotTransitionIn = 1f;
            dirt.MixerSnapshotDelayOut = 0.5f;
            dirt.MixerSnapshotTransitionOut = 1f;

            // The mixer zone only carries the open road snapshot, with transitions of 0.5 in and
            // out.
            var mixer = Child("mixer", zones).gameObject.AddComponent<GenericMixerZone>();
            mixer.MixerSnapshot = Snapshot("open road");
            mixer.MixerTransitionInTime = 0.5f;
            mixer.MixerTransitionOutTime = 0.5f;

            var music = Child("music", zones).gameObject.AddComponent<MusicZone>();
            // The music zone has a sting child source plus an AudioSource of its own at volume
            // 0.8; the two radio songs are held in sfxMusic.
            Source("sting", music.transform, Clip("radio-off-sting", 1f));
            music.gameObject.AddComponent<AudioSource>().volume = 0.8f;
            music.sfxMusic = new[] { Clip("radio-song-1", 8f), Clip("radio-song-2", 8f) };
            music.IntroTime = 2f;
            music.FadeOutTime = 0.5f;
            music.MixerSnapshot = Snapshot("radio");
            music.MixerSnapshotTransitionIn = 0.5f;

            // Town sets speed from 80 down to 40, its set's Speed, on the way in; its out
            // transition carries no speed change.
            var town = Child("town", zones).gameObject.AddComponent<TownZone>();
            Source("sfxAmbient", town.transform, Clip("town-ambience", 5f), loop: true);
            town.AmbientFadeOut = 1f;
            town.PlayerSounds = new PlayerSoundSet { Name = "town", Speed = 40f, DriveAmbienceLoop = Clip("cobblestone-loop", 4f) };
            town.PlayerTransitionIn = new TransitionSoundSet {
                Name = "into town", DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("cobblestone-in", 2f)),
                SpeedTransition = SpeedTransitionType.Absolute, SpeedStart = 80f, SpeedEnd = 40f, SpeedCurve = Curve(0f, 0f, 1f, 1f),
            };
            town.PlayerTransitionOut = new TransitionSoundSet {
                Name = "out of town", DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("cobblestone-out", 2f)),
            };
            town.PlayerTransitionDelayIn = 1f;
            town.PlayerTransitionDelayOut = 0.5f;
            town.MixerSnapshot = Snapshot("town");
            town.MixerSnapshotDelayIn = 0.5f;
            town.MixerSnapshotTransitionIn = 1f;
            town.MixerSnapshotDelayOut = 0.5f;
            town.MixerSnapshotTransitionOut = 1f;

            // The sea set's Speed of 90 is above drive's 80, and neither sea transition carries a
            // speed change; sea alone among the zones sets AmbientLoopFadeOut.
            var sea = Child("sea", zones).gameObject.AddComponent<SeaZone>();
            Source("sfxAmbIn", sea.transform, Clip("sea-ambience-in", 3f));
            Source("sfxAmbLoop", sea.transform, Clip("waves-loop", 6f), loop: true);
            Source("sfxAmbOut", sea.transform, Clip("sea-ambience-out", 2f));
            sea.AmbientLoopDelay = 2.5f;
            sea.AmbientTransitionOutDelay = 1f;
            sea.AmbientLoopFadeOut = 1f;
            sea.PlayerSounds = new PlayerSoundSet { Name = "sea", Speed = 90f, DriveAmbienceLoop = Clip("coast-wind-loop", 5f) };
            sea.PlayerTransitionIn = new TransitionSoundSet {
                Name = "onto the coast road", DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("coast-wind-in", 2f)),
            };
            sea.PlayerTransitionOut = new TransitionSoundSet {
                Name = "off the coast road", DriveAmbience = ClipTrans(0.5f, 0.5f, Clip("coast-wind-out", 2f)),
            };
            sea.PlayerTransitionDelayIn = 1f;
            sea.PlayerTransitionDelayOut = 1f;
            sea.MixerSnapshot = Snapshot("sea");
            sea.MixerSnapshotDelayIn = 0.5f;
            sea.MixerSnapshotTransitionIn = 1f;
            sea.MixerSnapshotDelayOut = 0.5f;
            sea.MixerSnapshotTransitionOut = 1f;

            var rain = Child("rain", zones).gameObject.AddComponent<RainZone>();
            // The rain in and out sources get no clip; the three rain clips sit in the zone's
            // fields.
            Source("sfxRainIn", rain.transform, null);
            Source("sfxRainOut", rain.transform, null);
            rain.sfxRainIn = Clip("rain-in", 3f);
            rain.sfxRainLoop = Clip("rain-loop", 4f);
            rain.sfxRainOut = Clip("rain-out", 3f);
            rain.CrossFadeOutTime = 0.5f;
            rain.MixerSnapshot = Snapshot("rain");
            rain.MixerSnapshotTransitionIn = 2f;
            rain.MixerSnapshotTransitionOut = 2f;

            // Tunnel has a looping hum child and an AudioSource on the zone itself; tunnel-in and
            // tunnel-out are held in fields.
            var tunnel = Child("tunnel", zones).gameObject.AddComponent<TunnelZone>();
            Source("ambience", tunnel.transform, Clip("tunnel-hum", 4f), loop: true);
            tunnel.gameObject.AddComponent<AudioSource>();
            tunnel.sfxTunnelIn = Clip("tunnel-in", 2f);
            tunnel.sfxTunnelOut = Clip("tunnel-out", 2f);
            tunnel.MixerSnapshot = Snapshot("tunnel");

            var window = Child("window", zones).gameObject.AddComponent<WindowZone>();
            window.gameObject.AddComponent<AudioSource>();
            window.sfxWindowUp = Clip("window-up", 2f);
            window.sfxWindowDown = Clip("window-down", 2f);
            window.MixerSnapshot = Snapshot("window open");
            window.MixerTransitionUp = 2f;
            window.MixerTransitionDown = 2f;
        }

        // ------------------------------------------------------------------------------------------------------
        // placeholders and small makers
        // ------------------------------------------------------------------------------------------------------

        /// <summary>A blank clip of the given length.</summary>
        public static AudioClip Clip(string name, float seconds)
        {
            // A mono clip at 1000 samples per second, so it lasts the given seconds: 0.15 s gives
            // 150 samples. The cast truncates, so anything finer than a millisecond is dropped.
            return AudioClip.Create(name, (int)(seconds * 1000f), 1, 1000, false);
        }

        public static AudioClipStereo StereoClip(string name, float seconds)
        {
            // Each side is its own clip, with -L or -R added to the name: StereoClip("tires-skid",
            // 1f) makes tires-skid-L and tires-skid-R.
            return new AudioClipStereo { L = Clip(name + "-L", seconds), R = Clip(name + "-R", seconds) };
        }

        static AudioMixerSnapshot Snapshot(string name)
        {
            // Every snapshot points at the shared mixer, so Register must have run before any
            // builder calls this.
            return new AudioMixerSnapshot { name = name, audioMixer = _mixer };
        }

        /// <summary>A curve through (time, value) pairs.</summary>
        static AnimationCurve Curve(params float[] timeValuePairs)
        {
            // An odd count drops the last number, so Curve(0f, 1f, 0.3f) makes one key. Curve(0f,
            // 1f, 0.3f, 0.6f, 1f, 1f) makes the keys (0, 1), (0.3, 0.6) and (1, 1).
            var keys = new Keyframe[timeValuePairs.Length / 2];
            for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timeValuePairs[2 * i], timeValuePairs[2 * i + 1]);
            return new AnimationCurve(keys);
        }

        static AudioTransition NoTransition()
        {
            return new AudioTransition { TransitionType = AudioTransitionType.None };
        }

        static AudioTransition ClipTrans(float inTime, float outTime, params AudioClip[] clips)
        {
            // Mono clips go in TransitionClips; StereoTrans fills TransitionClipsStereo instead,
            // with the same timing fields.
            return new AudioTransition {
                TransitionType = AudioTransitionType.Clip,
                ClipTransition = new ClipTransitionData { TransitionClips = clips, InTime = inTime, OutTime = outTime },
            };
        }

        static AudioTransition StereoTrans(float inTime, float outTime, params AudioClipStereo[] clips)
        {
            return new AudioTransition {
                TransitionType = AudioTransitionType.Clip,
                ClipTransition = new ClipTransitionData { TransitionClipsStereo = clips, InTime = inTime, OutTime = outTime },
            };
        }

        /// <summary>The channel's pitch dips and comes back.</summary>
        static AudioTransition PitchDip(float duration)
        {
            return new AudioTransition {
                TransitionType = AudioTransitionType.Curve,
                CurveTransitions = new[] {
                    new CurveTransitionData {
                        // The pitch curve runs from 1 down to 0.7 at 0.3 and back to 1 at 1, with
                        // EndValue 1 and Range 0.5 to 2.
                        TransitionTarget = CurveTransitionTarget.Pitch, Duration = duration, EndValue = 1f,
                        Curves = new[] { Curve(0f, 1f, 0.3f, 0.7f, 1f, 1f) }, Range = new Vector2(0.5f, 2f),
                    },
                },
            };
        }

        /// <summary>An exposed mixer parameter dips and comes back.</summary>
        static AudioTransition MixerDip(string param, float duration)
        {
            return new AudioTransition {
                TransitionType = AudioTransitionType.Curve,
                CurveTransitions = new[] {
                    new CurveTransitionData {
                        // ParamName names a float exposed in Register, as ambienceVolume is. The
                        // curve holds at 1 until 0.5 and then falls to 0 at 1, with EndValue -6
                        // and Range -80 to 0.
                        TransitionTarget = CurveTransitionTarget.MixerParam, ParamName = param, Duration = duration, EndValue = -6f,
                        Curves = new[] { Curve(0f, 1f, 0.5f, 1f, 1f, 0f) }, Range = new Vector2(-80f, 0f),
                    },
                },
            };
        }

        static Transform Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.transform;
        }

        static AudioSource Source(string name, Transform parent, AudioClip clip, bool loop = false)
        {
            var source = Child(name, parent).gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = loop;
            // No source starts by itself on Awake; every sound here begins only when code plays
            // it.
            source.playOnAwake = false;
            return source;
        }

        static AudioChannelPool Pool(string name, Transform parent, bool stereo)
        {
            var pool = Child(name, parent).gameObject.AddComponent<AudioChannelPool>();
            // Four channels by default; BuildGame raises the stereo car pool to 6.
            pool.PoolSize = 4;
            pool.Stereo = stereo;
            pool.Mixer = _mixer;
            return pool;
        }

        static RectTransform UiRoot(string name)
        {
            // Canvas roots are 800x600, and Rect defaults to the same size at (0, 0), so a screen
            // made with no sizes covers the whole canvas.
            var go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>();
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(800, 600);
            return rect;
        }

        static RectTransform Rect(string name, Transform parent, float x = 0, float y = 0, float width = 800, float height = 600)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            var rect = (RectTransform)go.transform;
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        static TextMeshProUGUI Label(string name, Transform parent, string text, float x, float y)
        {
            // Every label is a 200x30 rect with a TextMeshProUGUI on it.
            var label = Rect(name, parent, x, y, 200, 30).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>A button with its label; onClick is wired as in the scene (null: the code adds its own).</summary>
        static Button MakeButton(string name, Transform parent, string label, float x, float y, UnityAction onClick)
        {
            // Image, Button, ButtonSfx and HighlightFix share the button's object, and its text is
            // the single child named label, which ConsoleView's LabelText reads as the button's
            // name.
            var rect = Rect(name, parent, x, y, 200, 30);
            rect.gameObject.AddComponent<Image>();
            var button = rect.gameObject.AddComponent<Button>();
            rect.gameObject.AddComponent<ButtonSfx>();
            rect.gameObject.AddComponent<HighlightFix>();
            Label("label", rect, label, 0, 0);
            // A null onClick adds no listener; the chapter and star buttons are made this way.
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }
    }
}
