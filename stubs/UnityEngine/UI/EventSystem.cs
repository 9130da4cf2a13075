// Stand-in for the Unity engine (UnityEngine.EventSystems: EventSystem, UIBehaviour, BaseInputModule, event data and
// handler interfaces), written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>Holds the selection and runs the input module on its object every frame. The first one awake is
    /// `current`.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        static EventSystem() { EngineHost.Resetting += () => systems.Clear(); }

        GameObject _selected;
        bool _selecting;

        public static EventSystem current
        {
            get
            {
                foreach (var s in systems) if (s != null && s.IsActive()) return s;
                return null;
            }
        }

        public GameObject currentSelectedGameObject => _selected;

        /// <summary>True while SetSelectedGameObject runs the deselect and select handlers.</summary>
        public bool alreadySelecting => _selecting;

        /// <summary>The first enabled BaseInputModule on this object.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (var m in gameObject.GetComponentsInChildren<BaseInputModule>())
                    if (m.gameObject == gameObject && m.enabled) return m;
                return null;
            }
        }

        /// <summary>OnDeselect on the old selection's handlers, then OnSelect on the new one's (null clears).</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            try
            {
                if (selected == _selected) return;
                var data = new BaseEventData(this);
                var old = _selected;
                if (old != null) foreach (var h in Handlers<IDeselectHandler>(old)) h.OnDeselect(data);
                _selected = selected;
                if (selected != null) foreach (var h in Handlers<ISelectHandler>(selected)) h.OnSelect(data);
            }
            finally { _selecting = false; }
        }

        // The handlers on that object itself, skipping disabled behaviours (none when the object is inactive).
        internal static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            foreach (var h in go.GetComponentsInChildren<T>())
            {
                var c = h as Component;
                if (c == null || c.gameObject != go) continue;
                if (c is Behaviour b && !b.enabled) continue;
                list.Add(h);
            }
            return list;
        }

        void Awake() { systems.Add(this); }

        void OnDestroy() { systems.Remove(this); }

        void Update()
        {
            if (current != this) return;
            var module = currentInputModule;
            if (module != null) module.Process();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        /// <summary>Called by the EventSystem on the same object once a frame.</summary>
        public abstract void Process();
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
}
