/*
 * Shakes a UI rect every frame around the anchored position it had at Awake. The rect slides
 * horizontally with the player's road position. Random jitter is added on top: a base gain, more
 * as the player moves away from the road center, and more after hits, scaled by the hit count and
 * fading as the last hit gets older. Update does nothing while the app is paused or no game
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OblaNia.BlindDrive {
    public class ScreenUI : MonoBehaviour {
        public float RoadOffset;
        public float RoadJitter;
        public AnimationCurve RoadJitterCurve;
        public Vector2[] HitJitter;
        public float HitDecayTime;
        public AnimationCurve HitDecayCurve;

        public float JitterGain = 0.2f;

        private RectTransform _rect;
        private Vector2 _center;
        private Vector2 _current;
        private Vector2 _velocity = Vector2.zero;

        private float hitTime = 0;

        private void Awake() {
            _rect = transform as RectTransform;
            _center = _rect.anchoredPosition;
            _current = _center;
        }

        private void Update() {
            if (App.current.IsGamePaused || Game.current == null) return;

            //slide with road
            _current = _center + 
                Player.current.RoadPosition * new Vector2(RoadOffset, 0);

            //add small jitters
            //road position
            float gain = JitterGain;
            gain += RoadJitterCurve.Evaluate(Mathf.Abs(Player.current.RoadPosition)) * RoadJitter;
            //hit decay
            var jitter = HitJitter[Mathf.Clamp(Game.current.Hits, 0, HitJitter.Length - 1)];
            // Goes from 0 to 1 over HitDecayTime after the last hit. For example, with
            // HitDecayTime 2 and 1 second elapsed, diff is 0.5, and the curve picks a point
            // between the jitter range's x and y for the clamped hit count.
            var diff = Mathf.Clamp01((Time.time - Game.current.HitTime) / HitDecayTime);
            gain += Mathf.Lerp(jitter.x, jitter.y, HitDecayCurve.Evaluate(diff));

            // The position is rebuilt from _current every frame, so random offsets never pile up
            // from one frame to the next.
            _rect.anchoredPosition = _current + Random.insideUnitCircle * gain;
        }
    }
}
