// Replacement for InControl's InControlInputModule (the menus' EventSystem input module), written from this game's callers.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    // The game hands in MoveAction and SubmitAction. Each frame (Process, called by the EventSystem):
    // a direction of MoveAction pressed this frame moves the selection from the selected Selectable
    // along its navigation (FindSelectableOnUp etc.); Submit pressed this frame submits the selected
    // object (a Button clicks when active and interactable).
    public class InControlInputModule : BaseInputModule
    {
        public PlayerTwoAxisAction MoveAction { get; set; }

        public PlayerAction SubmitAction { get; set; }

        public override void Process()
        {
            EventSystem events = eventSystem;
            if (events == null) { return; }

            if (MoveAction != null)
            {
                if (MoveAction.Up.WasPressed) { Move(events, s => s.FindSelectableOnUp()); }
                if (MoveAction.Down.WasPressed) { Move(events, s => s.FindSelectableOnDown()); }
                if (MoveAction.Left.WasPressed) { Move(events, s => s.FindSelectableOnLeft()); }
                if (MoveAction.Right.WasPressed) { Move(events, s => s.FindSelectableOnRight()); }
            }

            GameObject selected = Selected(events);
            if (SubmitAction != null && SubmitAction.WasPressed && selected != null)
            {
                BaseEventData data = new BaseEventData(events);
                foreach (ISubmitHandler handler in EventSystem.Handlers<ISubmitHandler>(selected))
                {
                    handler.OnSubmit(data);
                }
            }
        }

        // The selected object, or null when nothing or an inactive object is selected.
        static GameObject Selected(EventSystem events)
        {
            GameObject selected = events.currentSelectedGameObject;
            return selected != null && selected.activeInHierarchy ? selected : null;
        }

        static void Move(EventSystem events, Func<Selectable, Selectable> next)
        {
            GameObject selected = Selected(events);
            Selectable from = selected == null ? null : selected.GetComponent<Selectable>();
            if (from == null) { return; }
            Selectable to = next(from);
            if (to != null && to.IsActive())
            {
                events.SetSelectedGameObject(to.gameObject);
            }
        }
    }
}
