// Stand-in for the Unity engine (UnityEngine.Transform and UnityEngine.RectTransform), written from this game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    // Positions are plain offsets: the world position is the sum of the local positions up the tree (rotation and
    // scale are kept but not applied to children).
    public class Transform : Component
    {
        internal Transform parentRaw;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => parentRaw == null ? localPosition : parentRaw.position + localPosition;
            set => localPosition = parentRaw == null ? value : value - parentRaw.position;
        }

        public Quaternion rotation
        {
            get => parentRaw == null ? localRotation : parentRaw.rotation * localRotation;
            set => localRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value;
        }

        public Transform parent
        {
            get => parentRaw;
            set => SetParent(value);
        }

        public int childCount => children.Count;

        /// <summary>Keeps the world position, as Unity's SetParent(parent) does.</summary>
        public void SetParent(Transform parent)
        {
            var pos = position;
            var rot = rotation;
            SetParentRaw(parent);
            position = pos;
            rotation = rot;
            if (parent != null) EngineHost.MoveToScene(gameObject, parent.gameObject.scene);
            if (gameObject.IsLive) EngineHost.AwakeTree(gameObject);
            EngineHost.StopCoroutinesOfInactive();
        }

        internal void SetParentRaw(Transform parent)
        {
            for (var p = parent; p != null; p = p.parentRaw)
                if (p == this) throw new System.InvalidOperationException("SetParent: a transform can't be its own ancestor");
            parentRaw?.children.Remove(this);
            parentRaw = parent;
            parent?.children.Add(this);
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            localRotation = other.localRotation;
        }

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parentRaw == null ? 0 : parentRaw.children.IndexOf(this);

        public void SetAsLastSibling()
        {
            if (parentRaw == null) return;
            parentRaw.children.Remove(this);
            parentRaw.children.Add(this);
        }

        /// <summary>A descendant by relative path ("a/b"); inactive children are found too.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    /// <summary>Made by <c>AddComponent&lt;RectTransform&gt;()</c> or <c>new GameObject(name, typeof(RectTransform))</c>,
    /// which replace the plain Transform. Anchors and pivot are centred: rect is sizeDelta around the pivot.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get; set; }

        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r) sizeDelta = r.sizeDelta;
        }
    }
}
