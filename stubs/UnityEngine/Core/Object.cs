// Stand-in for the Unity engine (UnityEngine.Object: Unity null, Destroy, Instantiate), written from this game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        /// <summary>
        /// Unity throws a MissingReferenceException when the name of a destroyed object is read;
        /// this stub still returns it.
        /// </summary>
        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Deferred to the end of the current (or next) frame: OnDestroy, then removed from its parent.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, (position, rotation));

        static T Clone<T>(T original, (Vector3 position, Quaternion rotation)? place) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            // Unity also instantiates other Object kinds, such as a ScriptableObject; this stub
            // throws for anything but a GameObject or a Component.
            if (root == null) throw new ArgumentException("Instantiate: only GameObjects and Components can be instantiated.");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject copy;
            using (EngineHost.BeginBatch()) // the Awakes run once every field is set
            {
                copy = CloneTree(root, null, map, pairs);
                copy.name = root.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                if (place.HasValue)
                {
                    copy.transform.position = place.Value.position;
                    copy.transform.rotation = place.Value.rotation;
                }
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            if (src.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.CopyFrom(src.transform);
            if (parent != null) go.transform.SetParentRaw(parent);
            go.activeSelfRaw = src.activeSelf;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var clone = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)clone).enabledRaw = b.enabledRaw;
                map[c] = clone;
                pairs.Add((c, clone));
                EngineHost.ComponentAdded(clone); // queued in Instantiate's batch
            }
            foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Fields declared below the engine's own base classes are copied; Object references into the cloned tree are
        // remapped, also in arrays and lists; [Serializable] classes of the game/stubs are copied as Unity's
        // serializer would; other references are shared.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Unity copies only serialized fields (public or marked SerializeField, and not
            // NonSerialized) and leaves the rest at their defaults; here every instance field
            // below the engine bases is copied.
            for (var t = from.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(Transform) || t == typeof(RectTransform);

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // Unity's serializer gives a null field of a Serializable class type back as a new
                // instance; here it stays null.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return value;
                case Delegate: return value;
            }
            var type = value.GetType();
            if (type.IsValueType || depth > 8) return value;
            if (value is Array array && type.GetArrayRank() == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.Assembly.FullName.StartsWith("System") && type.Assembly != typeof(object).Assembly)
            {
                var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}
