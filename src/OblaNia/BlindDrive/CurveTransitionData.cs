/*
 * Describes one curve transition: pitch or a named mixer parameter moved toward EndValue over
 * Duration, using one curve picked at random, with the result clamped to Range, x as the minimum
 * and y as the maximum.
 */
using UnityEngine;

namespace OblaNia.BlindDrive {
    [System.Serializable]
    public enum CurveTransitionTarget {
        MixerParam,
        Pitch
    }

    [System.Serializable]
    public class CurveTransitionData {
        public CurveTransitionTarget TransitionTarget;
        public string ParamName;
        public float Duration;
        public float EndValue;
        public AnimationCurve[] Curves;
        public Vector2 Range = new Vector2( 0f, 1f );
    }
}
