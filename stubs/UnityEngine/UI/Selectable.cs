// Stand-in for the Unity engine (UnityEngine.UI.Selectable, Button, Navigation), written from this game's callers.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        bool _interactable = true;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        /// <summary>Turning it off while selected clears the selection, as the engine does.</summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                _interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting)
                    es.SetSelectedGameObject(null);
            }
        }

        protected bool hasSelection { get; private set; }
        protected bool isPointerInside { get; private set; }

        /// <summary>interactable, and no CanvasGroup above (or on) it with interactable off.</summary>
        public bool IsInteractable()
        {
            if (!_interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        public void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Unity's select, deselect and pointer handlers also run the colour or sprite transition
        /// for the new state; here they only set the flags.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;

        /// <summary>The nearest active, interactable sibling Selectable in that direction (x, y), measured between
        /// their RectTransform anchoredPositions; null when there is none.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            var parent = transform.parent;
            if (parent == null) return null;
            float dx = dir.x, dy = dir.y;
            float len = (float)Math.Sqrt(dx * dx + dy * dy);
            if (len <= 0f) return null;
            dx /= len; dy /= len;
            Vector2 from = Position(transform);
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            // Unity weighs every active Selectable in the scene and measures from rect edge points
            // in world space; this stub looks only at siblings under the same parent, by local
            // position.
            for (int i = 0; i < parent.childCount; i++)
            {
                var other = parent.GetChild(i).GetComponent<Selectable>();
                if (other == null || other == this || !other.IsActive() || !other.IsInteractable()) continue;
                if (other.navigation.mode == Navigation.Mode.None) continue;
                Vector2 to = Position(other.transform);
                float ox = to.x - from.x, oy = to.y - from.y;
                float dot = dx * ox + dy * oy;
                if (dot <= 0f) continue;
                float score = dot / (ox * ox + oy * oy); // as the engine scores: ahead and close
                if (score > bestScore) { bestScore = score; best = other; }
            }
            return best;
        }

        // A RectTransform's anchoredPosition is its local x/y in the stand-in.
        static Vector2 Position(Transform t) => new Vector2(t.localPosition.x, t.localPosition.y);

        // The navigation's target that way: explicit fields, or FindSelectable for the automatic modes.
        public Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, Navigation.Mode.Vertical, new Vector3(0f, 1f, 0f));
        public Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, Navigation.Mode.Vertical, new Vector3(0f, -1f, 0f));
        public Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1f, 0f, 0f));
        public Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, Navigation.Mode.Horizontal, new Vector3(1f, 0f, 0f));

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            var mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if (mode == Navigation.Mode.Automatic || mode == axis) return FindSelectable(transform.rotation * dir);
            return null;
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>Invokes onClick when the button is active and interactable.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }
}
