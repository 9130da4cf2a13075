/*
 * Shows one chapter entry as a button whose look and click action depend on whether the chapter is
 * available. RefreshState sets the button up on first use, then dims or restores it. A click
 * passes PassageName and ContinueType to the main menu's chapter selection.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
    [RequireComponent(typeof(Button))]
    public class ChapterLink : MonoBehaviour
    {
        /// <summary>
        /// The passage name which triggers the level select
        /// </summary>
        public string PassageName;
        /// <summary>
        /// Name of the chapter.
        /// </summary>
        public string ChapterTitle;
        /// <summary>
        /// What the star should do when clicked
        /// </summary>
        public StoryContinueType ContinueType = StoryContinueType.LevelSelect;
        /// <summary>
        /// ID number of the star
        /// </summary>
        public int Number { get; set; }

        private Button _button;
        private CanvasGroup _group;
        private TextMeshProUGUI _text;
        private string _chapterName;

        private void Init()
        {
            _group = GetComponent<CanvasGroup>();
            _button = GetComponent<Button>();
            _button.onClick.AddListener(() =>
            {
                App.current.Menu.MainMenu.Chapters_Select(PassageName, ContinueType);
            });
            _text = _button.GetComponentInChildren<TextMeshProUGUI>();
            _chapterName = _text.text;
        }

        /// <summary>
        /// Init runs on the first refresh, so Button stays null until RefreshState has been called
        /// once.
        /// </summary>
        public void RefreshState(bool available)
        {
            if (_button == null)
                Init();

            if (available)
            {
                _group.alpha = 1f;
                _button.interactable = true;
                // ChapterTitle must be non-null whenever the chapter is available, since it is
                // upper-cased here.
                _text.text = App.current.Menu.MainMenu.Chapters_FormatLinkText(true, Number, ChapterTitle.ToUpper());
            }
            else
            {
                // Locked chapters are drawn at 30% opacity, cannot be clicked, and get no title in
                // their label.
                _group.alpha = 0.3f;
                _button.interactable = false;
                _text.text = App.current.Menu.MainMenu.Chapters_FormatLinkText(false, Number, null);
            }
        }

        public Button Button { get => _button; }
    }

    public enum StoryContinueType
    {
        NewGame,
        Resume,
        Savepoint,
        Checkpoint,
        LevelSelect
    }
}
