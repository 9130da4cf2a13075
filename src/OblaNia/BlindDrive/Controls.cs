/*
 * Declares the game's input actions and their default key bindings, adds the accelerometer
 * bindings for steering, and keeps the controller choice and the vibrate switch in PlayerPrefs.
 * Vibrate has no MonoBehaviour of its own, so it runs its delay as a coroutine on App.current.
 */
using System.Collections;
using InControl;
using UnityEngine;

namespace OblaNia.BlindDrive {
    /// <summary>
    /// The game's input actions, bound to keys. With the Tilt controller the accelerometer's sideways
    /// tilt also steers, as an analog value that each steer action's StateThreshold judges.
    /// </summary>
    public class Controls : PlayerActionSet {
        const string Pref_Controller = "controller";
        const string Pref_Vibrate = "vibrate";

        public PlayerAction SteerLeft;
        public PlayerAction SteerRight;
        public PlayerAction MenuUp;
        public PlayerAction MenuDown;
        public PlayerAction MenuLeft;
        public PlayerAction MenuRight;
        public PlayerAction MenuSubmit;
        public PlayerAction MenuCancel;
        public PlayerAction Pause;
        public PlayerAction Skip;
        public PlayerTwoAxisAction Move;

        public Controls() {
            SteerLeft = CreatePlayerAction("Steer Left");
            SteerRight = CreatePlayerAction("Steer Right");
            MenuUp = CreatePlayerAction("Menu Up");
            MenuDown = CreatePlayerAction("Menu Down");
            MenuLeft = CreatePlayerAction("Menu Left");
            MenuRight = CreatePlayerAction("Menu Right");
            MenuSubmit = CreatePlayerAction("Menu Submit");
            MenuCancel = CreatePlayerAction("Menu Cancel");
            Pause = CreatePlayerAction("Pause");
            Skip = CreatePlayerAction("Skip");
            // The four menu actions become one two-axis value: left and right give x, down and up
            // give y.
            Move = CreateTwoAxisPlayerAction(MenuLeft, MenuRight, MenuDown, MenuUp);

            SteerLeft.AddDefaultBinding(Key.LeftArrow);
            SteerRight.AddDefaultBinding(Key.RightArrow);
            // Tilting the device to the left gives a negative x.
            SteerLeft.AddDefaultBinding(() => Controller == ControllerType.Tilt ? -Input.acceleration.x : 0f);
            // These bindings are read every frame. For any controller but Tilt they give 0, so
            // only the keys steer. For example, a sideways reading of 0.4 gives SteerRight 0.4 and
            // SteerLeft -0.4, so only SteerRight can pass its threshold.
            SteerRight.AddDefaultBinding(() => Controller == ControllerType.Tilt ? Input.acceleration.x : 0f);
            MenuUp.AddDefaultBinding(Key.UpArrow);
            MenuDown.AddDefaultBinding(Key.DownArrow);
            // The arrow keys also drive the steer actions, so one key press moves both.
            MenuLeft.AddDefaultBinding(Key.LeftArrow);
            MenuRight.AddDefaultBinding(Key.RightArrow);
            MenuSubmit.AddDefaultBinding(Key.Return);
            MenuCancel.AddDefaultBinding(Key.Escape);
            Pause.AddDefaultBinding(Key.P);
            Skip.AddDefaultBinding(Key.S);
        }

        /// <summary>
        /// Keyboard while none has been chosen.
        /// </summary>
        public ControllerType Controller {
            // The enum is stored as its int (Dummy 0, Keyboard 1, Tilt 2), so reordering
            // ControllerType changes what saved choices read back as.
            get { return PlayerPrefs.HasKey(Pref_Controller) ? (ControllerType)PlayerPrefs.GetInt(Pref_Controller) : ControllerType.Keyboard; }
            set {
                PlayerPrefs.SetInt(Pref_Controller, (int)value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// On while never switched off.
        /// </summary>
        public bool VibrateEnabled {
            // Only a stored 1 counts as on; any other stored value reads as off.
            get { return !PlayerPrefs.HasKey(Pref_Vibrate) || PlayerPrefs.GetInt(Pref_Vibrate) == 1; }
            set {
                PlayerPrefs.SetInt(Pref_Vibrate, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public void Vibrate(float delay) {
            if (VibrateEnabled) {
                // App.current must already be set, which App's Awake does.
                App.current.StartCoroutine(VibrateDelayed(delay));
            }
        }

        static IEnumerator VibrateDelayed(float delay) {
            // WaitForSeconds uses scaled time, so a delayed vibration waits while the game is
            // paused. With no delay, it vibrates during the Vibrate call itself.
            if (delay > 0f) {
                yield return new WaitForSeconds(delay);
            }
            Handheld.Vibrate();
        }
    }

    public enum ControllerType {
        Dummy,
        Keyboard,
        Tilt
    }
}
