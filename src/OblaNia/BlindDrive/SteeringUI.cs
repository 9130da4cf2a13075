/*
 * Slides a steering UI rect sideways to follow the player's steer side. When the player steers
 * left or right, the rect waits a delay and then eases out to plus or minus SteerOffsetMax. When
 * steering returns to center, it eases back from wherever it was at that moment. Random jitter is
 * added on top: a base gain, more for larger steer offsets, and more after hits, scaled by the
 * game's hit count and decaying over time. Awake records the rest position, and Update skips while
 * paused or with no game.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OblaNia.BlindDrive {
    public class SteeringUI : MonoBehaviour {
        public float SteerOffsetMax;
        public float SteerJitterMax;

        public AnimationCurve SteerSideCurve;
        public AnimationCurve SteerCenterCurve;
        public AnimationCurve SteerJitterCurve;

        public float SteerSideDelay;
        public float SteerSideTime;
        public float SteerCenterDelay;
        public float SteerCenterTime;

        public Vector2[] JitterPerHit;
        public float JitterDecayTime;
        public AnimationCurve JitterDecayCurve;

        public float JitterGain;

        private RectTransform _rect;
        private Vector2 _center;
        private float _startOffset;

        private void Awake () {
            _rect = transform as RectTransform;
            _center = _rect.anchoredPosition;
        }

        private void Update () {
            if (App.current.IsGamePaused || Game.current == null) return;

            Vector2 pos = _center;

            var jitterMag = JitterGain;
            var side = Player.current.SteerSide;
            var time = Player.current.SteerTime;
            var delay = side == Side.Center ? SteerCenterDelay : SteerSideDelay;
            var duration = side == Side.Center ? SteerCenterTime : SteerSideTime;
            // Left maps to -SteerOffsetMax, Right to +SteerOffsetMax, and Center to 0.
            var sideMax = (side == Side.Left ? -1 : side == Side.Right ? 1 : 0) * SteerOffsetMax;
            var curve = side == Side.Center ? SteerCenterCurve : SteerSideCurve;

            // SteerTime equals Time.time only on the frame steering changed, so the displayed x
            // offset from the center, jitter included, becomes the start of the return to center.
            if (time == Time.time) {
                //changed direction
                _startOffset = _rect.anchoredPosition.x - _center.x;
            }

            // Time since the steering change, minus the delay, is clamped to the duration and
            // normalized before going through the curve. For example, with delay 0.1, duration 0.4
            // and 0.3 seconds elapsed, the curve gets 0.5.
            float t = curve.Evaluate(Mathf.Clamp(Time.time - time - delay, 0, duration) / duration);
            // Lerp clamps t, so a curve that overshoots 0 or 1 cannot push the rect past
            // _startOffset or sideMax.
            float offset = side == Side.Center ?
                Lerp(_startOffset, 0, t) :
                Lerp(0, sideMax, t);
            // Jitter grows with the fraction of the maximum offset reached, as shaped by
            // SteerJitterCurve.
            jitterMag += SteerJitterCurve.Evaluate(Mathf.Abs(offset) / SteerOffsetMax) * SteerJitterMax;
            pos += new Vector2( offset, 0);

            //hit jitter
            var jitter = JitterPerHit[Mathf.Clamp(Game.current.Hits, 0, JitterPerHit.Length-1)];
            var diff = Mathf.Clamp01((Time.time - Game.current.HitTime) / JitterDecayTime);
            jitterMag += Mathf.Lerp(jitter.x, jitter.y, JitterDecayCurve.Evaluate(diff));
            
            pos += Random.insideUnitCircle * jitterMag;
            _rect.anchoredPosition = pos;
        }

        /// <summary>
        /// Linear blend from a to b. t is clamped to the range 0 to 1 unless extrapolate is set, so
        /// Lerp(0, 10, 1.5) returns 10, but 15 with extrapolate.
        /// </summary>
        public static float Lerp(float a, float b, float t, bool extrapolate = false) {
            if (!extrapolate) t = Mathf.Clamp01(t);
            return t * b + (1 - t) * a;
        }
    }
}
