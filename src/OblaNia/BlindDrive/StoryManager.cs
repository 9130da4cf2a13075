using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Cradle;

namespace OblaNia.BlindDrive
{
    /// <summary>
    /// Plays the level story that sits on the same object: runs the events its macros queue, follows
    /// each passage's link once its events are done, and ends the run at a passage without a link.
    /// Progress (checkpoint, savepoint, visited passages) is kept in PlayerPrefs.
    /// </summary>
    public class StoryManager : MonoBehaviour
    {
        const string CheckpointKey = "story-checkpoint";
        const string SavepointKey = "story-savepoint";
        const string VisitedKeyPrefix = "story-visited-";

        public AudioChannelPool DialogChannelPool;
        public AudioMixerGroup DialogMixerGroup;

        public event Action OnDialogStart;
        public event Action OnDialogEnd;
        public event Action OnCheckpoint;
        public event Action<Car> OnTutorialCarApproach;
        public event Action OnTutorialCarDone;

        public Story Story { get; private set; }
        public Queue<StoryEvent> StoryEvents { get; private set; }
        /// <summary>
        /// The passage the run started at, then the last checkpoint passage reached.
        /// </summary>
        public string LevelName { get; private set; }

        bool _running;
        bool _linkFollowed;
        bool _tutorialPassage;

        StoryEvent _event;
        float _eventTakenTime;
        bool _eventPlayed;
        readonly List<DialogEvent> _dialogs = new List<DialogEvent>();

        readonly List<Car> _cars = new List<Car>();
        Car _tutorialCar;
        bool _tutorialCarShown;

        public static bool HasContinuePoint(StoryContinueType type)
        {
            switch (type)
            {
                case StoryContinueType.Resume:
                case StoryContinueType.Savepoint:
                    return PlayerPrefs.HasKey(SavepointKey);
                case StoryContinueType.Checkpoint:
                    return PlayerPrefs.HasKey(CheckpointKey);
                default:
                    return true;
            }
        }

        public static bool HasEverVisited(string passageName)
        {
            return PlayerPrefs.HasKey(VisitedKeyPrefix + passageName);
        }

        void Awake()
        {
            Story = GetComponent<Story>();
            StoryEvents = new Queue<StoryEvent>();
            Story.OnPassageEnter += Story_OnPassageEnter;
            // Subscribed before Game's Start makes the first car.
            Game.current.OnCarGenerated += Game_OnCarGenerated;
        }

        void OnDestroy()
        {
            if (Story != null) Story.OnPassageEnter -= Story_OnPassageEnter;
            if (Game.current != null) Game.current.OnCarGenerated -= Game_OnCarGenerated;
        }

        /// <summary>
        /// Starts the story at the continue point: the start passage, the savepoint, the last
        /// checkpoint or the given passage. A missing point falls back to the start passage.
        /// </summary>
        public void Begin(StoryContinueType type, string passage)
        {
            string start;
            switch (type)
            {
                case StoryContinueType.Resume:
                case StoryContinueType.Savepoint:
                    start = PlayerPrefs.GetString(SavepointKey, null);
                    break;
                case StoryContinueType.Checkpoint:
                    start = PlayerPrefs.GetString(CheckpointKey, null);
                    break;
                case StoryContinueType.LevelSelect:
                    start = passage;
                    break;
                default:
                    start = null;
                    break;
            }
            if (string.IsNullOrEmpty(start)) start = Story.StartPassage;

            // Retry restarts where this run started until the run reaches a checkpoint of its own.
            if (type != StoryContinueType.Checkpoint) Store(CheckpointKey, start);
            LevelName = start;

            _running = true;
            // Begin also runs the story's startup passages before its start passage.
            Story.StartPassage = start;
            Story.Begin();
        }

        /// <summary>
        /// Stops the dialog lines that are playing and ends them.
        /// </summary>
        public void SkipDialog()
        {
            if (_dialogs.Count == 0) return;
            foreach (DialogEvent dialog in _dialogs)
            {
                dialog.Stop();
                dialog.EndTime = Time.time;
            }
            _dialogs.Clear();
            if (OnDialogEnd != null) OnDialogEnd();
        }

        void Story_OnPassageEnter(StoryPassage passage)
        {
            _linkFollowed = false;
            _tutorialPassage = passage.Tags.Contains("tutorial");
            Store(VisitedKeyPrefix + passage.Name, "1");
            if (passage.Tags.Contains("savepoint"))
            {
                Store(SavepointKey, passage.Name);
            }
            if (passage.Tags.Contains("checkpoint"))
            {
                Store(CheckpointKey, passage.Name);
                LevelName = passage.Name;
                if (OnCheckpoint != null) OnCheckpoint();
            }
        }

        static void Store(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        void Game_OnCarGenerated(Car car)
        {
            _cars.Add(car);
        }

        void Update()
        {
            if (!_running) return;

            GameState state = Game.current.GameState;
            if (state == GameState.Crashing || state == GameState.Crashed)
            {
                StopEvents();
                return;
            }
            if (App.current.IsGamePaused) return;

            UpdateTutorialCars();
            UpdateDialogs();
            RunEvents();

            // The passage is done once its output is complete and its events have run.
            if (_event == null && StoryEvents.Count == 0 && Story.State == StoryState.Idle && !_linkFollowed)
            {
                StoryLink link = Story.GetCurrentLinks().FirstOrDefault();
                _linkFollowed = true;
                if (link != null)
                    Story.DoLink(link.Name);
                else
                    EndRun();
            }
        }

        /// <summary>
        /// Events run one after another: each waits its Delay, plays, and holds the queue until its
        /// EndTime when it should be waited for.
        /// </summary>
        void RunEvents()
        {
            while (true)
            {
                if (_event == null)
                {
                    if (StoryEvents.Count == 0) return;
                    _event = StoryEvents.Dequeue();
                    _eventTakenTime = Time.time;
                    _eventPlayed = false;
                }
                if (!_eventPlayed)
                {
                    if (Time.time < _eventTakenTime + _event.Delay) return;
                    _eventPlayed = true;
                    _event.Play();
                    DialogEvent dialog = _event as DialogEvent;
                    // A line whose clip is missing ends at once and never counts as playing.
                    if (dialog != null && Time.time < dialog.EndTime)
                    {
                        _dialogs.Add(dialog);
                        if (_dialogs.Count == 1 && OnDialogStart != null) OnDialogStart();
                    }
                }
                if (_event.ShouldWait && Time.time < _event.EndTime) return;
                _event = null;
            }
        }

        void UpdateDialogs()
        {
            if (_dialogs.Count == 0) return;
            _dialogs.RemoveAll(dialog => Time.time >= dialog.EndTime);
            if (_dialogs.Count == 0 && OnDialogEnd != null) OnDialogEnd();
        }

        /// <summary>
        /// A car that starts approaching during a tutorial passage is shown by the tutorial overlay
        /// (one at a time) until it is gone, has stopped approaching or has arrived.
        /// </summary>
        void UpdateTutorialCars()
        {
            if (_tutorialCarShown && (_tutorialCar == null || _tutorialCar.State != CarState.Approaching
                || Time.time >= _tutorialCar.ApproachStartTime + _tutorialCar.ApproachTime))
            {
                TutorialCarDone();
            }

            for (int i = _cars.Count - 1; i >= 0; i--)
            {
                Car car = _cars[i];
                if (car == null)
                {
                    _cars.RemoveAt(i);
                    continue;
                }
                if (car.State != CarState.Approaching) continue;
                _cars.RemoveAt(i);
                if (_tutorialPassage && !_tutorialCarShown)
                {
                    _tutorialCar = car;
                    _tutorialCarShown = true;
                    if (OnTutorialCarApproach != null) OnTutorialCarApproach(car);
                }
            }
        }

        void TutorialCarDone()
        {
            _tutorialCar = null;
            _tutorialCarShown = false;
            if (OnTutorialCarDone != null) OnTutorialCarDone();
        }

        /// <summary>
        /// A crash stops the story's events: the queue is dropped and a playing line is cut.
        /// </summary>
        void StopEvents()
        {
            _running = false;
            _event = null;
            StoryEvents.Clear();
            SkipDialog();
            if (_tutorialCarShown) TutorialCarDone();
        }

        /// <summary>
        /// The end of the level: the game is stopped as a crash that is not one, so the menu shows the
        /// ending instead of the crash screen.
        /// </summary>
        void EndRun()
        {
            Game game = Game.current;
            if (game.GameState == GameState.Cutscene) game.CutsceneExit();
            game.GameOverCrash = false;
            game.GameOverTextTemplate = game.TextTemplateEnding;
            game.RegisterHit(null, Side.Center, game.MaxHits);
        }
    }
}
