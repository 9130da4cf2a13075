using System;
using System.Collections.Generic;
using System.Linq;
using Cradle;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OblaNia.BlindDrive.Example
{
    /// <summary>
    /// What the player would see and hear, as console lines: the menu story's passage (its text and links) when it
    /// changes, the texts that come on screen, the selected button, the level story's passage, every sound that
    /// starts (its channel, clip and side), the HUD when it changes, and the engine's log and analytics lines.
    /// </summary>
    public sealed class ConsoleView
    {
        readonly List<(AudioSource source, AudioClip clip)> _sounds = new List<(AudioSource, AudioClip)>();
        readonly Dictionary<TextMeshProUGUI, string> _shownTexts = new Dictionary<TextMeshProUGUI, string>();
        readonly HashSet<string> _passageTexts = new HashSet<string>();
        string _menuPassage, _menuShown, _buttonsShown, _levelPassage, _hudShown;
        GameObject _selected, _pointed;

        /// <summary>Listens to the engine's sounds and log lines (after Scenes.Register, which may reset them).</summary>
        public void Attach()
        {
            EngineHost.SoundStarted += (source, clip) => _sounds.Add((source, clip));
            EngineHost.Output += line => Print("   . " + line);
        }

        public void Print(string line)
        {
            Console.WriteLine("{0,6:0.0}  {1}", Time.unscaledTime, line);
        }

        /// <summary>Reports what changed during the frame just run.</summary>
        public void AfterFrame()
        {
            ShowMenuPassage();
            ShowLevelPassage();
            ShowTexts();
            ShowButtons();
            ShowSelection();
            ShowSounds();
            ShowHud();
        }

        void ShowMenuPassage()
        {
            var app = App.current;
            if (app == null || app.Menu == null || app.Menu.Twine == null) return;
            Story story = app.Menu.Twine;
            if (story.CurrentPassageName == null) return;

            if (story.CurrentPassageName != _menuPassage)
            {
                _menuPassage = story.CurrentPassageName;
                _menuShown = null;
                _passageTexts.Clear();
                Print("== " + _menuPassage + " ==");
            }
            // The output comes when the passage has run (a cue may hold the story first).
            var texts = story.GetCurrentText().Select(t => t.Text.Trim()).Where(t => t.Length > 0).ToList();
            var links = story.GetCurrentLinks().Select(l => l.Text == l.Name || string.IsNullOrEmpty(l.Text) ? l.Name : l.Name + " (" + l.Text + ")").ToList();
            var shown = string.Join("|", texts) + "|" + string.Join("|", links);
            if (shown == _menuShown || texts.Count + links.Count == 0) return;
            _menuShown = shown;
            _passageTexts.Clear();
            foreach (var t in texts) _passageTexts.Add(t);
            foreach (var t in texts) Print("   " + t);
            if (links.Count > 0) Print("   links: " + string.Join(" | ", links));
        }

        // The buttons on screen, when they change.
        void ShowButtons()
        {
            var labels = EngineHost.FindAll<Button>()
                .Where(b => b.gameObject.activeInHierarchy && b.enabled && b.IsInteractable() && HasLabel(b.gameObject) && !FadedOut(b.transform))
                .Select(b => Label(b.gameObject)).ToList();
            var shown = string.Join(" | ", labels);
            if (shown == _buttonsShown) return;
            _buttonsShown = shown;
            if (labels.Count > 0) Print("   buttons: [" + string.Join("] [", labels) + "]");
        }

        void ShowLevelPassage()
        {
            var game = Game.current;
            if (game == null || game.StoryManager == null || game.StoryManager.Story == null) return;
            var name = game.StoryManager.Story.CurrentPassageName;
            if (name == null || name == _levelPassage) return;
            _levelPassage = name;
            Print("-- level: " + name + " --");
        }

        // Texts that come on screen or change (button labels are shown through the selection, the HUD by itself).
        void ShowTexts()
        {
            var visible = new HashSet<TextMeshProUGUI>();
            foreach (var text in EngineHost.FindAll<TextMeshProUGUI>())
            {
                if (!text.gameObject.activeInHierarchy || !text.enabled || string.IsNullOrWhiteSpace(text.text)) continue;
                if (IsButtonLabel(text) || UnderHud(text.transform)) continue;
                visible.Add(text);
                if (_shownTexts.TryGetValue(text, out var was) && was == text.text) continue;
                _shownTexts[text] = text.text;
                if (_passageTexts.Contains(text.text.Trim())) continue;
                // Named by the object, or by its parent for a plain "text".
                var t = text.transform;
                var name = t.name == "text" && t.parent != null ? t.parent.name : t.name;
                Print(name.EndsWith("-label") ? "   \"" + text.text + "\"" : "   " + name + ": \"" + text.text + "\"");
            }
            foreach (var gone in _shownTexts.Keys.Where(t => !visible.Contains(t)).ToList()) _shownTexts.Remove(gone);
        }

        static bool IsButtonLabel(TextMeshProUGUI text)
        {
            var parent = text.transform.parent;
            return parent != null && parent.GetComponent<Button>() != null;
        }

        static bool UnderHud(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.GetComponent<HudUI>() != null) return true;
            return false;
        }

        void ShowSelection()
        {
            var events = EventSystem.current;
            var selected = events == null ? null : events.currentSelectedGameObject;
            if (selected != null && !selected.activeInHierarchy) selected = null;
            if (selected == _selected) return;
            _selected = selected;
            if (selected != null) Print("   > " + Label(selected));
        }

        static bool FadedOut(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha < 0.01f) return true;
            }
            return false;
        }

        static bool HasLabel(GameObject button)
        {
            return !string.IsNullOrWhiteSpace(LabelText(button));
        }

        static string Label(GameObject button)
        {
            var text = LabelText(button);
            return string.IsNullOrWhiteSpace(text) ? button.name : text;
        }

        // A button's label: the first shown text among its children.
        static string LabelText(GameObject button)
        {
            var t = button.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                var label = t.GetChild(i).GetComponent<TextMeshProUGUI>();
                if (label != null && t.GetChild(i).gameObject.activeSelf) return label.text;
            }
            return null;
        }

        void ShowSounds()
        {
            foreach (var (source, clip) in _sounds)
            {
                if (clip == null || source == null) continue;
                var t = source.transform;
                if (t.name == "R" && _sounds.Any(s => s.source != null && s.source.transform.parent == t.parent && s.source.name == "L"))
                    continue; // a stereo channel is told once, by its left source
                var name = t.name == "L" && clip.name.EndsWith("-L") ? clip.name.Substring(0, clip.name.Length - 2) : clip.name;
                Print("   ~ " + Channel(t) + ": " + name + Side(source) + (source.loop ? " (loop)" : ""));
            }
            _sounds.Clear();
        }

        // The channel's name: a pool's channels are told by the pool.
        static string Channel(Transform t)
        {
            if (t.name == "L" || t.name == "R") t = t.parent;
            if (t.name.StartsWith("channel for ") || t.name.StartsWith("stereo channel for ")) t = t.parent;
            return t.name;
        }

        static string Side(AudioSource source)
        {
            float pan = source.panStereo;
            // A stereo channel heard from the right keeps its left source left; from the left the sources are swapped.
            if (source.name == "L") pan = -pan;
            return pan < -0.01f ? " (from the left)" : pan > 0.01f ? " (from the right)" : "";
        }

        void ShowHud()
        {
            var game = Game.current;
            if (game == null)
            {
                _hudShown = null;
                return;
            }
            var lives = Math.Max(game.MaxHits - game.Hits, 0);
            var shown = string.Format("HUD: {0} points | {1:0.0} km | lives {2}{3}", game.Points, Math.Floor(game.Distance * 10) / 10,
                new string('#', lives), new string('-', Math.Max(game.MaxHits - lives, 0)));
            if (shown == _hudShown) return;
            _hudShown = shown;
            Print(shown);
        }

        /// <summary>
        /// The pointer (mouse or touch): moves over the next button on screen, as a player points at it; the
        /// buttons' own pointer handlers react (HighlightFix selects what the pointer is over).
        /// </summary>
        public void PointAtNextButton()
        {
            var buttons = EngineHost.FindAll<Button>()
                .Where(b => b.gameObject.activeInHierarchy && b.enabled && b.IsInteractable() && HasLabel(b.gameObject))
                .Select(b => b.gameObject).ToList();
            if (buttons.Count == 0) return;
            int next = (_pointed == null ? -1 : buttons.IndexOf(_pointed)) + 1;
            if (_pointed != null)
                foreach (var handler in _pointed.GetComponentsInChildren<IPointerExitHandler>())
                    if (((Component)handler).gameObject == _pointed) handler.OnPointerExit(new PointerEventData(EventSystem.current));
            _pointed = buttons[next % buttons.Count];
            foreach (var handler in _pointed.GetComponentsInChildren<IPointerEnterHandler>())
                if (((Component)handler).gameObject == _pointed) handler.OnPointerEnter(new PointerEventData(EventSystem.current));
            Print("   pointer on " + Label(_pointed));
        }
    }
}
