using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
    //attached to: controller graphics
    public class ControllerUI : MonoBehaviour
    {
        /// <summary>
        /// UI element containing the dashboard graphics
        /// </summary>
        public RectTransform ElementContainer;

        /// <summary>
        /// Defines the opacity curve that applies to the dashboard elements in the dashboard
        /// </summary>
        public AnimationCurve Falloff;

        /// <summary>
        /// Time it takes for the dashboard to fade from one element to another
        /// </summary>
        public float ChangeLaneTime;

        /// <summary>
        /// Curve defining the rate at which the UI fades from lane to lane
        /// </summary>
        public AnimationCurve ChangeLaneCurve;

        /// <summary>
        /// Value changed by the story to amplify the player feedback on the dashboard element
        /// </summary>
        public float Gain;

        /// <summary>
        /// Set in Start, not Awake, so it is null for the first frame after this object loads.
        /// </summary>
        public static ControllerUI current { get; private set; }

        private float _velocity;

        /// <summary>
        /// 0 is the full left, 1 the full right and 0.5 the centre; it starts centred.
        /// </summary>
        private float _current = 0.5f;

        private List<Image> _elements = new List<Image>();

        private float _defaultGain;

        private float _defaultChangeLaneTime;

        private const float roundingError = 0.001f;

        /// <summary>
        /// Inspector values are captured here so that ResetToDefault can undo changes made by the
        /// story.
        /// </summary>
        private void Awake()
        {
            _defaultChangeLaneTime = ChangeLaneTime;
            _defaultGain = Gain;
        }

        public void ResetToDefault()
        {
            ChangeLaneTime = _defaultChangeLaneTime;
            Gain = _defaultGain;
        }

        /// <summary>
        /// Waits one frame so layout has settled and ElementContainer.rect.width is valid before
        /// measuring.
        /// </summary>
        private IEnumerator Start()
        {
            current = this;

            yield return null;

            float max = ElementContainer.rect.width;

            Debug.LogFormat("element container width: {0}", max);
            for (int i = 0; i < ElementContainer.childCount; i++)
            {
                var child = (RectTransform)ElementContainer.GetChild(i);

                // Children placed beyond the container width are hidden and left out of the fade.
                if (child.anchoredPosition.x > max)
                {
                    child.gameObject.SetActive(false);
                    continue;
                }

                _elements.Add(child.GetComponent<Image>());
            }
            Debug.LogFormat("visible dashboard elements: {0}", _elements.Count);

            // An odd count gives a single middle element for the centre position. For example,
            // with 6 visible elements the last is dropped, leaving 5 with index 2 in the middle.
            if (_elements.Count % 2 == 0)
            {
                //if the count is even, get rid of one
                var last = _elements[_elements.Count - 1];
                _elements.Remove(last);
                last.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            // Before Start has finished, or if no element fits, there is nothing to fade.
            if (_elements.Count == 0)
                return;

            var side = Player.current.SteerSide == Side.Right ? 1f :
                Player.current.SteerSide == Side.Left ? 0 :
                0.5f; //back to center

            // Eases toward the target side over about ChangeLaneTime seconds instead of jumping
            // between lanes.
            _current = Mathf.SmoothDamp(_current, side, ref _velocity, ChangeLaneTime);

            float elementsToSide = _elements.Count - 1;
            // Maps the 0 to 1 position onto element indices: with 5 elements, 0.5 gives i = 2.
            float i = _current * elementsToSide;

            for (int c = 0; c < _elements.Count; c++)
            {
                var e = _elements[c];
                var color = e.color;

                //1 at this element's location => i falloff => 0
                float x = elementsToSide > 0 ? Mathf.Abs(i - e.transform.GetSiblingIndex()) / elementsToSide : 0f;
                // A positive Gain can push alpha above 1, which Unity UI clamps when drawing.
                color.a = Falloff.Evaluate(x) * (1 + Gain);
                e.color = color;
            }
        }
    }
}
