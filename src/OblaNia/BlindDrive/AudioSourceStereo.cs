/*
 * Drives a pair of AudioSources, L and R, as one stereo voice. Each property setter writes both
 * sources, while the getters, isPlaying and length read only L. The constructors find child
 * objects named L and R, either by scene path or under a transform. isLeftHanded swaps which clip
 * side each source gets and mirrors the pan values.
 */
using UnityEngine;
namespace OblaNia.BlindDrive {
    public class AudioSourceStereo {
        public AudioSource L;
        public AudioSource R;

        private AudioClipStereo _clip;

        private bool _isLeftHanded = false;

        public AudioSourceStereo( string path ) {
            L = GameObject.Find( path + "/L" ).GetComponent<AudioSource>();
            R = GameObject.Find( path + "/R" ).GetComponent<AudioSource>();
        }

        public AudioSourceStereo( Transform transform, string path = "" ) {
            L = transform.Find( path + ( path.Length > 0 ? "/" : string.Empty ) + "L" ).GetComponent<AudioSource>();
            R = transform.Find( path + ( path.Length > 0 ? "/" : string.Empty ) + "R" ).GetComponent<AudioSource>();
        }

        /// <summary>
        /// Right pans the L source fully left and the R source fully right, Left does the reverse,
        /// and anything else centres both. Left-handed flips every sign, so Right then gives L +1
        /// and R -1.
        /// </summary>
        private static void GetPan( Side side, bool leftHanded, out float left, out float right ) {
            float mod = leftHanded ? -1f : 1f;
            switch( side ) {
                case Side.Right:
                    left = -1 * mod;
                    right = 1 * mod;
                    break;
                case Side.Left:
                    left = 1 * mod;
                    right = -1 * mod;
                    break;
                default:
                    left = 0f; right = 0f;
                    break;
            }
        }

        public void Pan( Side side ) {
            float left, right;
            GetPan( side, isLeftHanded, out left, out right );
            L.panStereo = left;
            R.panStereo = right;
        }

        /// <summary>
        /// Lerps each source between two pan settings: from Right to Center at ratio 0.5 gives L
        /// -0.5 and R +0.5 when not left-handed.
        /// </summary>
        public void Pan( Side a, Side b, float ratio ) {
            float startLeft, startRight;
            GetPan( a, isLeftHanded, out startLeft, out startRight );
            float goalLeft, goalRight;
            GetPan( b, isLeftHanded, out goalLeft, out goalRight );
            float left = Mathf.Lerp( startLeft, goalLeft, ratio );
            float right = Mathf.Lerp( startRight, goalRight, ratio );
            L.panStereo = left;
            R.panStereo = right;
        }

        public bool isLeftHanded {
            get {
                return _isLeftHanded;
            }
            // Reassigning the current clip routes its L and R clips to the swapped sources; pan is
            // not reapplied until Pan is called again.
            set {
                _isLeftHanded = value;
                // force re-assignment of clip
                clip = clip;
            }
        }

        public bool isPlaying {
            get {
                return L.isPlaying;
            }
        }

        public AudioClipStereo clip {
            get {
                return _clip;
            }
            set {
                _clip = value;
                // A null value clears both sources; left-handed sends the R clip to the L source,
                // and the L clip to the R source.
                L.clip = value == null ? null : _isLeftHanded ? value.R : value.L;
                R.clip = value == null ? null : _isLeftHanded ? value.L : value.R;
            }
        }

        public float volume {
            get {
                return L.volume;
            }
            set {
                L.volume = value;
                R.volume = value;
            }
        }

        public float pitch {
            get {
                return L.pitch;
            }
            set {
                L.pitch = value;
                R.pitch = value;
            }
        }

        public float time {
            get {
                return L.time;
            }
            set {
                L.time = value;
                R.time = value;
            }
        }

        /// <summary>
        /// Length of the clip on the L source, which is the R clip when left-handed;
        /// AudioClipStereo.length takes the longer side instead.
        /// </summary>
        public float length {
            get {
                return L.clip.length;
            }
        }

        public void Play() {
            L.Play();
            R.Play();
        }

        public void PlayDelayed( float delay ) {
            L.PlayDelayed( delay );
            R.PlayDelayed( delay );
        }

        public void Stop() {
            L.Stop();
            R.Stop();
        }
    }
}
