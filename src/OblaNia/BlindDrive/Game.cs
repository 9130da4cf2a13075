/*
 * Runs one driving session as a singleton: a coroutine spawns cars under a container transform at
 * timed intervals, while an Animator on the same object plays named wave states. Other code
 * reports hits and points, which add or remove lives; reaching MaxHits moves the state from
 * Driving through Crashing to Crashed, and Update then stops spawning and sends a game-over event.
 * Zones are looked up by name among the active children of a "zones" object, and only one can be
 * current at a time. Awake caches the Animator and keeps it disabled until Start has reset the
 * score, so waves never run on stale state.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace OblaNia.BlindDrive {
    /// <summary>
    /// Deals with most aspects of the gameplay outside of application logic.
    /// </summary>
    /// <remarks>Not particularly well structured but organically evolved. Needs a dozen small refactorings.</remarks>
    [ExecuteInEditMode]
    public class Game : MonoBehaviour {
        /// <summary>
        /// If true the player does not crash when hit.
        /// </summary>
        public bool GodMode;

        public Transform CarContainer;
        /// <summary>
        /// Inclusive range of approach times a prefab must fall within to be spawned; x and y may
        /// be given in either order because filters use their min and max.
        /// </summary>
        public Vector2 CarApproachTime;
        /// <summary>
        /// The three frequency values are summed into the pause after each spawn, e.g. 5 + 1 + 1
        /// gives 7 seconds, clamped at zero.
        /// </summary>
        public float CarFrequency = 5;
        public float CarFreqModifier = 1;
        public float CarFreqGlobalModifier = 1;
        /// <summary>
        /// Target lead time: a car whose ApproachTime is shorter gets the difference as BufferTime.
        /// </summary>
        public float CarBufferTime = 5;
        public bool PauseCars;

        public CarGroup[] DefaultCarGroups;
        public CarGroup[] CarGroups { get; set; }
        public event Action OnWaveEnded;
        public bool WaveIsStarting { get; set; }

        public float CurrentWaveTime {
            // Layer 0 normalized time: the integer part counts loops and the fraction is progress
            // through the current wave state.
            get { return _wavesController.GetCurrentAnimatorStateInfo(0).normalizedTime; }
        }

        public AudioMixer Mixer;
        public AudioMixerSnapshot DefaultMixerSnapshot;
        public StoryManager StoryManager { get; private set; }
        public Zone[] Zones { get; private set; }
        public Zone CurrentZone { get; private set; }

        public int Points { get; private set; }
        public float Distance { get; private set; }
        public int Hits { get; set; }
        public Side HitSide { get; private set; }
        public float HitTime { get; private set; }
        public float HitPauseTime = 3;
        public int MaxHits = 3;
        public int PointsPerLife = 20;
        public float CrashVibrateDelay = 0.2f;
        public float CrashStopDelay = 0.2f;
        /// <summary>
        /// True for HitPauseTime seconds after the last hit while any hits remain, e.g. a hit at
        /// t=10 with a pause of 3 pauses cars until t=13.
        /// </summary>
        public bool IsHitPaused { get { return Hits > 0 && Time.time - current.HitTime < current.HitPauseTime; } }

        public static Game current { get; private set; }

        [FormerlySerializedAs("sfxLifeSound")]
        public AudioSource LifeSfxChannel;
        public AudioChannelPool CarSfxPool;
        public AudioChannelPool CarSfxPoolStereo;
        public string TextTemplateCrash;
        public string TextTemplateEnding;
        public string GameOverTextTemplate { get; set; }
        public bool GameOverCrash { get; set; }

        // Called when GameState changes.
        public event Action OnStateChanged;
        // Called after a car has been generated.
        public event Action<Car> OnCarGenerated;

        public string[] Waves;
        public const string WaveSkipSwitch = "WaveSkipSwitch";
        private Animator _wavesController;
        private GameState _gameState;
        /// <summary>
        /// Points total at which the next life is restored; starts at PointsPerLife and moves up in
        /// PointsPerLife steps.
        /// </summary>
        private int _pointsLifeMilestone;
        /// <summary>
        /// One-shot override used by the next parameterless GenerateCar call, bypassing group and
        /// approach-time filtering.
        /// </summary>
        private Car _nextCarPrefab;

        public GameState GameState {
            get { return _gameState; }
            private set {
                // The event fires only on a real change, so assigning the same state twice
                // notifies listeners once.
                var stateChanged = value != _gameState;
                _gameState = value;
                if (stateChanged && OnStateChanged != null) {
                    OnStateChanged();
                }
            }
        }

        ////////////////////////////////////// MonoBehaviour methods ///////////////////////////////////////////

        /// <summary>
        /// Unity event function.
        /// </summary>
        void Awake() {
            // Published before any Start runs, so other components can reach this game through
            // current.
            current = this;
            _wavesController = GetComponent<Animator>();
            // Kept off until Start has reset the score and started the car coroutine.
            _wavesController.enabled = false;
            StoryManager = GetComponentInChildren<StoryManager>();
            CarGroups = DefaultCarGroups;
            DefaultMixerSnapshot.TransitionTo(0f);
        }

        /// <summary>
        /// Unity event function.
        /// </summary>
        void OnDestroy() {
            // With ExecuteInEditMode this also runs in the editor, where the dashboard cleanup
            // must not happen.
            if (!Application.isPlaying) {
                return;
            }

            if (ControllerUI.current != null) ControllerUI.current.ResetToDefault();
            if (App.current != null) {
                App.current.camDashboard.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = false;
                App.current.camDashboard.GetComponent<UnityStandardAssets.ImageEffects.Twirl>().enabled = false;
                App.current.layoutDashboard.transform.localScale = Vector3.one;
            }
            DefaultMixerSnapshot.TransitionTo(0f);
        }

        /// <summary>
        /// Unity event function.
        /// </summary>
        void Start() {
            if (App.current == null) gameObject.AddComponent<AudioListener>(); // One more edge case for testing
            // Only zones active at this moment are collected; ZoneEnter and ZoneContinue search
            // this array by GameObject name.
            Zones = GameObject.Find("zones").GetComponentsInChildren<Zone>().Where(zone => zone.gameObject.activeSelf).ToArray();
            Points = 0;
            Distance = 0f;
            Hits = 0;
            GameOverCrash = true;
            GameOverTextTemplate = TextTemplateCrash;
            _pointsLifeMilestone = PointsPerLife;
            _wavesController.enabled = true;
            // Started by name so that Update can stop it with StopCoroutine("CarSequence").
            StartCoroutine("CarSequence");
        }

        void Update() {
            if (App.current == null || App.current.IsGamePaused) return;

            // Once crashed, Update does nothing further; the crash handling below therefore runs
            // exactly once.
            if (GameState == GameState.Crashed) return;

            if (GameState == GameState.Crashing) {
                StopCoroutine("CarSequence");
                _wavesController.enabled = false;
                if (CurrentZone != null) CurrentZone.Crash();
                App.current.Controls.Vibrate(CrashVibrateDelay);
                GameState = GameState.Crashed;
                Events.GameOver
                    .Param("passage", StoryManager.LevelName)
                    .Param("totalHits", App.current.LevelTotalHits)
                    .Param("points", Points)
                    .Param("distance", Distance)
                    .Send();
                return;
            }

            // Speed is divided by 3600 and scaled by frame time, e.g. speed 72 held for one second
            // adds 0.02.
            Distance += Player.current.Speed / 3600 * Time.deltaTime;

            if (GameState == GameState.Hit) {
                // Hit lasts only until the next unpaused Update, then driving resumes.
                GameState = GameState.Driving;
            }

            // Freezing the Animator speed pauses wave progress during hit pauses and while cars
            // are paused.
            _wavesController.speed = ((PauseCars || IsHitPaused) ? 0f : 1f);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Game State Events                                                                                  //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        public void RegisterHit(Car car, Side hitSide, int hits = 1) {
            HitSide = hitSide;
            HitTime = Time.time;
            Hits += hits;
            App.current.LevelTotalHits += hits;

            // If we've been hit, all other cars suddenly disintegrate.
            DestroyAllCars(car);

            if (car != null) {
                Events.Hit
                    .Param("passage", StoryManager.Story.CurrentPassageName)
                    .Param("sound", car.DriveClipName.Replace(" ", string.Empty))
                    .Param("waveTime", CurrentWaveTime)
                    .Send();
            }
            // Hits still accumulate in other states, but only a hit while Driving can start a
            // crash.
            if (GameState == GameState.Driving) {
                GameState = Hits >= MaxHits ? GameState.Crashing : GameState.Hit;
            }
        }

        public void RegisterPoints(int points) {
            // Points scored outside Driving are ignored and leave the milestone unchanged.
            if (GameState == GameState.Driving) {
                Points += points;
                if (current.Hits > 0 && Points >= _pointsLifeMilestone) {
                    LifeSfxChannel.PlayOneShot(LifeSfxChannel.clip);
                    current.Hits--;
                }
                // Example with PointsPerLife 20: Points rising from 15 to 25 passes milestone 20,
                // restores one hit, then the milestone becomes (floor(25/20)+1)*20 = 40.
                _pointsLifeMilestone = (Mathf.FloorToInt((float)Points / PointsPerLife) + 1) * PointsPerLife;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Car events                                                                                         //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Repeatedly generate cars unless incidents require us to wait.
        /// </summary>
        /// <returns>The sequence.</returns>
        IEnumerator CarSequence() {
            while (true) {
                // All four conditions are rechecked each frame, so spawning resumes the first
                // frame none holds.
                while (PauseCars || IsHitPaused || WaveIsStarting || App.current.IsGamePaused) {
                    yield return null;
                }
                if (GenerateCar(Side.Center) != null) {
                    yield return new WaitForSeconds(Mathf.Max(CarFrequency + CarFreqModifier + CarFreqGlobalModifier, 0));
                } else {
                    // A failed spawn retries next frame rather than waiting the full interval.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Generates a new car with the specified prefab and placed on the specified side of the road.
        /// </summary>
        /// <param name="carPrefab">Car prefab.</param>
        /// <param name="side">Side.</param>
        public Car GenerateCar(Car carPrefab, Side side) {
            if (side == Side.Center) {
                // Integer Random.Range excludes its maximum, so this picks 0 or 1 with equal
                // chance.
                side = UnityEngine.Random.Range(0, 2) == 0 ? Side.Left : Side.Right;
            }

            // Example: CarBufferTime 5 and ApproachTime 3 give a buffer of 2; an approach time
            // above 5 gives 0.
            var buffer = Mathf.Max(CarBufferTime - carPrefab.ApproachTime, 0f);
            var spawn = Instantiate(carPrefab, CarContainer.transform.position, CarContainer.transform.rotation);
            spawn.transform.parent = CarContainer;
            spawn.Side = side;
            // The name records the expected arrival time, now plus buffer plus approach time;
            // format index 1 is the side and 0 the time.
            spawn.name = carPrefab.name + string.Format(" on {1} @ {0:0.0}", Time.time + buffer + spawn.ApproachTime, side);
            spawn.BufferTime = buffer;
            spawn.Prefab = carPrefab;
            // Listeners see the car after side, buffer and prefab are set.
            if (OnCarGenerated != null) OnCarGenerated(spawn);
            return spawn;
        }

        /// <summary>
        /// Generates a new car with the specified prefabs and placed on the specified side of the road.
        /// The car will be chosen from the array based on any approach time restrictions the current zone has.
        /// </summary>
        /// <param name="prefabs">Prefabs - an array of car objects.</param>
        /// <param name="side">Side.</param>
        public Car GenerateCar(Car[] prefabs, Side side) {
            // Example: CarApproachTime (4, 2) accepts prefabs with approach times from 2 to 4
            // inclusive.
            var validPrefabs = prefabs.Where(c => c.ApproachTime >= Mathf.Min(CarApproachTime.x, CarApproachTime.y)
                && c.ApproachTime <= Mathf.Max(CarApproachTime.x, CarApproachTime.y)).ToArray();

            Car spawn = null;
            if (validPrefabs.Length > 0) {
                var randomCar = validPrefabs[UnityEngine.Random.Range(0, validPrefabs.Length)];
                spawn = GenerateCar(randomCar, side);
            } else {
                Debug.LogWarning("Can't generate car - no valid cars in prefab list.");
            }
            return spawn;
        }

        /// <summary>
        /// Generates a new car on the specified side of the road.
        /// Chooses a random car prefab from the currently active car group.
        /// </summary>
        public Car GenerateCar(Side side = Side.Center) {
            // The queued prefab is cleared before spawning so it is used once, keeping the
            // requested side.
            if (_nextCarPrefab != null) {
                var carPrefab = _nextCarPrefab;
                _nextCarPrefab = null;
                return GenerateCar(carPrefab, side);
            }

            CarGroup[] validCarGroups = null;
            // Narrow down to valid car groups - some of the contained cars need to be able approach in the currently allowed range
            if (CarGroups.Length > 0) {
                // A group is kept if at least one of its prefabs fits the range, so the later
                // per-prefab filter has a candidate.
                validCarGroups = CarGroups.Where(group => group.Prefabs.Any(c =>
                    c.ApproachTime >= Mathf.Min(CarApproachTime.x, CarApproachTime.y)
                    && c.ApproachTime <= Mathf.Max(CarApproachTime.x, CarApproachTime.y))).ToArray();
            }
            if (validCarGroups == null || validCarGroups.Length == 0) {
                Debug.LogWarning("Can't generate car - no valid car groups available.");
                return null;
            }

            // Choose the car group based on weight
            float totalWeight = validCarGroups.Sum(gr => gr.Weight);
            float randomWeight = UnityEngine.Random.Range(0f, totalWeight);
            float weight = 0;
            Car[] prefabs = null;
            for (int i = 0; i < validCarGroups.Length; i++) {
                var group = validCarGroups[i];
                // Cumulative weight bands: weights 1 and 3 give bands [0,1) and [1,4); a draw of
                // 2.5 picks the second group.
                if (randomWeight >= weight && randomWeight < weight + group.Weight) {
                    prefabs = group.Prefabs;
                    break;
                }
                weight += group.Weight;
            }
            if (prefabs == null || prefabs.Length == 0) {
                Debug.LogWarning("Can't generate car - no prefabs found in car group.");
                return null;
            }

            return GenerateCar(prefabs, side);
        }

        /// <summary>
        /// Generates a new car on the center of the road using the specified prefab.
        /// </summary>
        public Car GenerateCar(Car carPrefab) {
            return GenerateCar(carPrefab, Side.Center);
        }

        internal void DestroyAllCars(Car except = null) {
            for (int i = 0; i < CarContainer.childCount; i++) {
                Transform car = CarContainer.GetChild(i);
                // Destroy takes effect at the end of the frame, so childCount stays stable while
                // this loop runs.
                if (except == null || car != except.transform) Destroy(car.gameObject);
            }
        }

        internal Car GetClosestCar() {
            Car closest = null;
            float closestTime = float.MaxValue;
            for (int i = 0; i < CarContainer.childCount; i++) {
                var car = CarContainer.GetChild(i).GetComponent<Car>();
                // Cars in other states and cars already past their arrival time are ignored; the
                // result is null when none qualify.
                if (car.State != CarState.Approaching) continue;
                // Remaining seconds until arrival, e.g. started at 10 with ApproachTime 4 at time
                // 12 gives 2.
                float arrivalTime = car.ApproachStartTime + car.ApproachTime - Time.time;
                if (arrivalTime > 0 && arrivalTime < closestTime) {
                    closest = car;
                    closestTime = arrivalTime;
                }
            }
            return closest;
        }

        internal Car GetFurthestCar() {
            Car furthest = null;
            float furthestTime = float.MinValue;
            for (int i = 0; i < CarContainer.childCount; i++) {
                var car = CarContainer.GetChild(i).GetComponent<Car>();
                if (car.State != CarState.Approaching) continue;
                float arrivalTime = car.ApproachStartTime + car.ApproachTime - Time.time;
                // Same arrival computation as GetClosestCar, keeping the largest positive value
                // instead.
                if (arrivalTime > 0 && arrivalTime > furthestTime) {
                    furthest = car;
                    furthestTime = arrivalTime;
                }
            }
            return furthest;
        }

        public void SetNextCarPrefab(Car carPrefab) {
            _nextCarPrefab = carPrefab;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Misc. game state                                                                                   //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Clears the current wave. Resets the car groups, pauses car generation and waits for remaining cars.
        /// Calls the OnWaveEnded event.
        /// </summary>
        /// <param name="notify">If set to <c>true</c> triggers OnWaveEnded event.</param>
        internal void WaveHasEnded(bool notify = true) {
            CarGroups = DefaultCarGroups;
            // Spawning stays paused after the wave ends until other code clears PauseCars.
            PauseCars = true;
            StartCoroutine(WaveWaitForCars(notify));
        }

        IEnumerator WaveWaitForCars(bool notify) {
            // Waits for the asset unload to finish before polling the container.
            yield return Resources.UnloadUnusedAssets();
            // Wait for all vehicles to disappear
            while (CarContainer.childCount > 0) {
                yield return null;
            }
            // The event is suppressed if the game left Driving while cars drained, such as after a
            // crash or during a cutscene.
            if (notify && OnWaveEnded != null
            && GameState == GameState.Driving
            ) {
                OnWaveEnded();
            }
        }

        public void WaveStart(string prefix = null) {
            // Holds CarSequence until other code sets it back to false.
            WaveIsStarting = true;
            var names = (prefix == null) ? Waves : Waves.Where(wv => wv.StartsWith(prefix)).ToArray();
            string wave;
            if (names.Length == 0) {
                // Fallback Animator state used when no wave name matches the prefix.
                wave = "default";
                Debug.LogWarningFormat("No waves found with the prefix '{0}'", prefix);
            }
            else {
                wave = names[UnityEngine.Random.Range(0, names.Length)];
            }
            // The skip flag is cleared before playing, so a previous WaveForceEnd cannot cut the
            // new wave short.
            _wavesController.SetBool(WaveSkipSwitch, false);
            // Plays on layer 0 from normalized time 0, restarting even if the same state is
            // already playing.
            _wavesController.Play(wave, 0, 0);
        }

        public void WaveForceEnd() {
            // The Animator reads this bool, and WaveStart clears it again.
            _wavesController.SetBool(WaveSkipSwitch, true);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Zone state                                                                                         //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        public float ZoneEnter(string name) {
            // Entering is refused while another zone is current; the caller gets 0 and the current
            // zone stays.
            if (CurrentZone != null) {
                Debug.LogErrorFormat("Can't enter zone '{0}' because a different zone is still active.", name);
                return 0;
            }
            // Matches the first active zone whose GameObject name equals the argument.
            CurrentZone = Zones.Where(zone => zone.name == name).FirstOrDefault();
            if (CurrentZone == null) {
                Debug.LogErrorFormat("Can't find zone '{0}'", name);
                return 0;
            }
            return CurrentZone.Enter();
        }

        public float ZoneContinue(string name) {
            // Unlike ZoneEnter, an active zone is not an error here and is left in place.
            if (CurrentZone != null) {
                // Don't do anything - assume new content will just come from a current zone fading out.
                return 0;
            }
            CurrentZone = Zones.Where(zone => zone.name == name).FirstOrDefault();
            if (CurrentZone == null) {
                Debug.LogErrorFormat("Can't find zone '{0}'", name);
                return 0;
            }
            return CurrentZone.Continue();
        }

        // Returns the time it would take until the zone is finished
        public float ZoneExit() {
            float time = 0;
            if (CurrentZone != null) {
                time = CurrentZone.Exit();
            }
            // Cleared even when no zone was active, so a following ZoneEnter is allowed.
            CurrentZone = null;
            return time;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Cutscene mode                                                                                      //
        ////////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Switches the current game state from Driving mode to Cutscene mode.
        /// </summary>
        public void CutsceneEnter() {
            // Entering is allowed only from Driving, so a cutscene cannot interrupt a Hit or
            // crash.
            if (GameState == GameState.Driving) {
                GameState = GameState.Cutscene;
                return;
            }
            Debug.LogError("Cutscene mode can only be entered while Game is in Driving state");
        }

        /// <summary>
        /// Switches the current game state from Cutscene mode back to Driving mode.
        /// </summary>
        public void CutsceneExit() {
            if (GameState != GameState.Cutscene) {
                Debug.LogError("Not currently in cutscene mode");
                return;
            }
            // Exit is allowed only from Cutscene, which keeps cutscene toggling from overriding
            // crash states.
            GameState = GameState.Driving;
        }
    }

    /// <summary>
    /// Driving is the first value, so a new game starts driving.
    /// </summary>
    public enum GameState {
        Driving,
        /// <summary>
        /// Set by RegisterHit and turned back into Driving by the next Update.
        /// </summary>
        Hit,
        Crashing,
        Crashed,
        Cutscene,
        Pause
    }
}
