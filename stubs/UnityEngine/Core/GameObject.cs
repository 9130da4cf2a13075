// Stand-in for the Unity engine (UnityEngine.GameObject), written from this game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRaw;
        internal bool activeSelfRaw = true;
        internal bool template;              // set on a prefab root (EngineHost.CreatePrefab)
        internal EngineHost.SceneData scene; // the scene the object belongs to (null: none)

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = EngineHost.SceneForNewObject();
            transformRaw = new Transform();
            Attach(transformRaw);
            EngineHost.AddObject(this);
            if (components != null)
                foreach (var t in components) AddComponent(t);
        }

        public Transform transform => transformRaw;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfRaw;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformRaw; t != null; t = t.parentRaw)
                    if (!t.gameObject.activeSelfRaw) return false;
                return true;
            }
        }

        // Not destroyed and not (under) a prefab template.
        internal bool IsLive
        {
            get
            {
                if (destroyed) return false;
                for (var t = transformRaw; t != null; t = t.parentRaw)
                    if (t.gameObject.template) return false;
                return true;
            }
        }

        /// <summary>
        /// Unlike Unity, which sends OnEnable and OnDisable when activity changes, this stub sends
        /// neither: turning an object on only runs any Awake still pending in its tree, and turning
        /// it off only stops coroutines whose owners are no longer active.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            activeSelfRaw = value;
            if (value) EngineHost.AwakeTree(this);
            else EngineHost.StopCoroutinesOfInactive();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transformRaw is RectTransform)) ReplaceTransform(new RectTransform());
                return transformRaw;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            var c = AddComponentRaw(type);
            EngineHost.ComponentAdded(c);
            return c;
        }

        // Creates and attaches a component without any message.
        internal Component AddComponentRaw(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: " + type + " is not a concrete Component");
            var c = (Component)Activator.CreateInstance(type, nonPublic: true);
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            EngineHost.RegisterComponent(c);
        }

        void ReplaceTransform(RectTransform rt)
        {
            var old = transformRaw;
            rt.CopyFrom(old);
            rt.parentRaw = old.parentRaw;
            rt.children.AddRange(old.children);
            foreach (var child in rt.children) child.parentRaw = rt;
            if (old.parentRaw != null) old.parentRaw.children[old.parentRaw.children.IndexOf(old)] = rt;
            rt.go = this;
            components[components.IndexOf(old)] = rt;
            transformRaw = rt;
            EngineHost.UnregisterComponent(old);
            old.destroyed = true;
            EngineHost.RegisterComponent(rt);
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var all = new List<T>();
            Collect(this, all, firstOnly: true);
            return all.Count > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var all = new List<T>();
            Collect(this, all, firstOnly: false);
            return all.ToArray();
        }

        static bool Collect<T>(GameObject go, List<T> into, bool firstOnly)
        {
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.components)
                if (c is T t) { into.Add(t); if (firstOnly) return true; }
            foreach (var child in go.transformRaw.children)
                if (Collect(child.gameObject, into, firstOnly) && firstOnly) return true;
            return false;
        }

        /// <summary>An active, live object by name or by path ("a/b": b whose parent is a; "/a": a root).</summary>
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineHost.Objects())
            {
                if (!go.IsLive || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transformRaw;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parentRaw;
                    ok = t != null && t.gameObject.name == parts[i];
                }
                if (ok && (!rooted || t.parentRaw == null)) return go;
            }
            return null;
        }
    }
}
