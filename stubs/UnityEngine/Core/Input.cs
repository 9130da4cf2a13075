// Stand-in for the Unity engine's device input (UnityEngine.Input, KeyCode, Cursor): key states and acceleration set by the host (EngineHost.SetKey, EngineHost.Acceleration).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        P = 112,
        Q = 113,
        S = 115,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineHost.KeyDown(key);
        public static Vector3 acceleration => EngineHost.Acceleration;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
