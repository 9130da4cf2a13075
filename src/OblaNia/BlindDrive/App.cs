using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OblaNia.BlindDrive {
    /// <summary>
    /// The application in scene "app": input, the menu and its story, loading and unloading the game
    /// scene, pause and best scores.
    /// </summary>
    public class App : MonoBehaviour {
        const string Pref_BestPoints = "best-points";
        const string Pref_BestDistance = "best-distance";

        public MenuShared Menu;
        public Camera camMenu;
        public Camera camDashboard;
        public RectTransform layoutDashboard;

        public static App current { get; private set; }
        public Controls Controls { get; private set; }

        public event Action OnGameLoaded;
        public event Action OnGameUnloading;

        /// <summary>
        /// Hits of the current run, kept across retries from a checkpoint.
        /// </summary>
        public int LevelTotalHits { get; set; }

        public int BestPoints { get { return PlayerPrefs.GetInt(Pref_BestPoints); } }
        public float BestDistance { get { return PlayerPrefs.GetFloat(Pref_BestDistance); } }

        private bool _isGamePaused;
        // The game this App loaded; null while none is loaded.
        private Game _game;

        /// <summary>
        /// Pausing stops game time and the audio listener; sounds that ignore the listener pause (the
        /// interface sounds) keep playing.
        /// </summary>
        public bool IsGamePaused {
            get { return _isGamePaused; }
            set {
                _isGamePaused = value;
                Time.timeScale = value ? 0f : 1f;
                AudioListener.pause = value;
            }
        }

        ////////////////////////////////////// MonoBehaviour methods ///////////////////////////////////////////

        void Awake() {
            // Published here so the other scripts of this scene reach it from their Awake.
            current = this;
            Controls = new Controls();
        }

        IEnumerator Start() {
            Menu.InputModule.MoveAction = Controls.Move;
            Menu.InputModule.SubmitAction = Controls.MenuSubmit;

            // The story begins only once the menu scene is there: MenuMain's Awake has to set
            // doneSoundcheck before the "begin" passage reads it.
            yield return Menu.MainMenuLoad();
            Menu.Twine.Begin();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Game loading                                                                                       //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        public void GameStart(StoryContinueType continueType, string passage) {
            StartCoroutine(GameLoader(continueType, passage));
        }

        IEnumerator GameLoader(StoryContinueType continueType, string passage) {
            Coroutine unloading = GameUnload();
            if (unloading != null) yield return unloading;

            // A retry restarts at the last checkpoint and keeps counting the hits of the run.
            if (continueType != StoryContinueType.Checkpoint) LevelTotalHits = 0;

            // The menu scene goes while the game scene loads, so the game is there as soon as the menu
            // story shows "ingame".
            Menu.MainMenuUnload();
            yield return SceneManager.LoadSceneAsync("game", LoadSceneMode.Additive);

            _game = Game.current;
            // Raised before the story starts, so the handlers hear the first passage's events.
            if (OnGameLoaded != null) OnGameLoaded();
            _game.StoryManager.Begin(continueType, passage);
        }

        /// <summary>
        /// Keeps the best scores and unloads the game; returns the unloading coroutine, or null when no
        /// game is loaded.
        /// </summary>
        public Coroutine GameUnload() {
            if (_game == null) return null;

            if (_game.Points > BestPoints) PlayerPrefs.SetInt(Pref_BestPoints, _game.Points);
            if (_game.Distance > BestDistance) PlayerPrefs.SetFloat(Pref_BestDistance, _game.Distance);
            PlayerPrefs.Save();

            // Raised while Game.current is still alive, so handlers can unsubscribe from it.
            if (OnGameUnloading != null) OnGameUnloading();
            _game = null;
            return StartCoroutine(GameUnloader());
        }

        IEnumerator GameUnloader() {
            yield return SceneManager.UnloadSceneAsync("game");
            // Leaving the game from the pause menu leaves no pause behind.
            IsGamePaused = false;
            yield return Resources.UnloadUnusedAssets();
        }

        public void Quit() {
            Application.Quit();
        }
    }
}
