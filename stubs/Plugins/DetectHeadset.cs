// Stand-in for the headphone-detection device plugin (DetectHeadset.Detect, read by MenuMain's sound check), written from this game's callers.
using UnityEngine;

public static class DetectHeadset
{
    static DetectHeadset()
    {
        EngineHost.Resetting += () => Detected = false;
    }

    // What Detect() reports; there is no device, so false unless the host or a test sets it.
    public static bool Detected { get; set; }

    public static bool Detect()
    {
        return Detected;
    }
}
