using UnityEngine;

namespace OblaNia.BlindDrive
{
    /// <summary>
    /// Serializable so options can be set up in the inspector as plain data, not as components.
    /// </summary>
    [System.Serializable]
    public class ControllerOption
    {
        /// <summary>
        /// Controller type to use when this option is selected
        /// </summary>
        public ControllerType Controller;

        /// <summary>
        /// The platform where this controller is available
        /// </summary>
        public Platform Platform;

        /// <summary>
        /// True if this controller is available for selection on the current platform
        /// </summary>
        public bool IsAvailable => Platform.HasFlag(Platform.Mobile);

        /// <summary>
        /// Image to show for the main menu
        /// </summary>
        public Sprite OptionsGraphic;

        /// <summary>
        /// Text to show for the main menu
        /// </summary>
        public string OptionsText;

        /// <summary>
        /// Image to show in the tutorial level when idle.
        /// If null, the graphic selected for the main menu is used instead.
        /// </summary>
        public Sprite TutorialIdleGraphic;

        /// <summary>
        /// Image to show in the tutorial level when the player is attempting to steer.
        /// If null, the idle graphic will be reused.
        /// </summary>
        public Sprite TutorialSteerGraphic;

        /// <summary>
        /// Text to show in the tutorial level
        /// </summary>
        public string TutorialText;

        /// <summary>
        /// Determines whether the tutorial overlay should show up in the center instead of the bottom
        /// </summary>
        public bool TutorialOverlayMid = true;

        /// <summary>
        /// Determines whether the graphic shown in the tutorial level should be flipped to match steering direction (Accelerometer controls only)
        /// </summary>
        public bool TutorialFlipImage = true;

        /// <summary>
        /// Amount of time to wait after the player has started the game before showing the tutorial
        /// </summary>
        public float TutorialDelay = 2.5f;

        /// <summary>
        /// Determines whether the tutorial overlay is displayed centered when not in mid stage
        /// </summary>
        public bool TutorialOverlaySideVisible = false;

        /// <summary>
        /// Graphic to display when asking the player to make a choice
        /// </summary>
        public Sprite ChoiceGraphic;

        /// <summary>
        /// Text to display when asking the player to make a choice
        /// </summary>
        public string ChoiceText;
    }
}
