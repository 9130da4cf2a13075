// Stand-in for the Unity engine (UnityEngine.AnimationCurve, UnityEngine.Keyframe), written from this game's callers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keyframe holds a time, a value and two tangents; AnimationCurve keeps its own time-sorted
    /// copy of the keys, hands out copies, and Evaluate blends the first key at or after the time
    /// with the one before it.
    /// </summary>
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    /// <summary>Cubic Hermite between keys using their out/in tangents (an infinite tangent holds the value: a step);
    /// clamped to the first and last key outside them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
        }

        public Keyframe[] keys => (Keyframe[])_keys.Clone();

        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            var last = _keys[_keys.Length - 1];
            if (time >= last.time) return last.value;

            int i = 1;
            while (_keys[i].time < time) i++;
            var k0 = _keys[i - 1];
            var k1 = _keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
