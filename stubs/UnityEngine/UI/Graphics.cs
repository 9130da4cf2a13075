// Stand-in for the Unity engine (UnityEngine.Canvas, CanvasGroup, Camera, Sprite, UnityEngine.UI.Graphic, Image,
// HorizontalLayoutGroup, LayoutRebuilder), written from this game's callers; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        /// <summary>False makes the Selectables below it not interactable.</summary>
        public bool interactable { get; set; } = true;
    }

    /// <summary>Created by the builder: <c>new Sprite { name = "life-full" }</c>.</summary>
    public sealed class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout is computed by the stand-in.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
