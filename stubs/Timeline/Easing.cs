// Replacement for the Easing helper that comes with the Timeline library (sine curves used by AudioChannelPool), written from this game's callers.
using System;

public static class Easing
{
    public enum EaseType
    {
        easeInSine,
        easeOutSine,
    }

    // Value between start and end at progress value (0..1).
    public delegate float EasingFunction(float start, float end, float value);

    public static EasingFunction GetEasingFunction(EaseType easingFunction)
    {
        switch (easingFunction)
        {
            case EaseType.easeInSine: return EaseInSine;
            case EaseType.easeOutSine: return EaseOutSine;
            default: throw new ArgumentOutOfRangeException(nameof(easingFunction));
        }
    }

    // Slow start: start + (end - start) * (1 - cos(value * pi / 2)).
    public static float EaseInSine(float start, float end, float value)
    {
        end -= start;
        return -end * (float)Math.Cos(value * (Math.PI / 2)) + end + start;
    }

    // Slow finish: start + (end - start) * sin(value * pi / 2).
    public static float EaseOutSine(float start, float end, float value)
    {
        end -= start;
        return end * (float)Math.Sin(value * (Math.PI / 2)) + start;
    }
}
