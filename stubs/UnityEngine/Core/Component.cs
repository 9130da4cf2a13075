// Stand-in for the Unity engine (UnityEngine.Component and UnityEngine.Behaviour), written from this game's callers.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal long order;
        internal bool awoken;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        public override string name
        {
            get => go?.name;
            set { if (go != null) go.name = value; }
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();

        /// <summary>Engine hook for stand-in components that need time: called once per frame after the Updates and
        /// before the coroutines, while the object is active in the hierarchy (and, for a Behaviour, enabled).</summary>
        internal virtual void EngineUpdate() { }

        // Live: not destroyed, not under a prefab template.
        internal bool IsRunning => !destroyed && go != null && go.IsLive && go.activeInHierarchy && (!(this is Behaviour b) || b.enabledRaw);
    }

    public class Behaviour : Component
    {
        internal bool enabledRaw = true;

        public bool enabled
        {
            get => enabledRaw;
            set => enabledRaw = value;
        }
    }
}
