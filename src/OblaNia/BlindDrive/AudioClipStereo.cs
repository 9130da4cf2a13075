/*
 * A serializable pair of left and right clips, with helpers that pick one pair at random from an
 * array, either of ready clips or of resource paths that are then loaded asynchronously.
 */
using UnityEngine;

namespace OblaNia.BlindDrive {
    [System.Serializable]
    public class AudioClipStereo {
        public AudioClip L;
        public AudioClip R;

        public override string ToString() {
            return string.Format( "L={0}, R={1}", L.name, R.name );
        }

        /// <summary>
        /// Takes the longer side: 3.0 s and 3.2 s give 3.2 s.
        /// </summary>
        public float length {
            get {
                return Mathf.Max( L.length, R.length );
            }
        }

        /// <summary>
        /// Redraws while the pick shares its left clip with last, unless the array has only one
        /// entry, then stores the pick in last; null or empty input returns null.
        /// </summary>
        public static AudioClipStereo RandomSelect( AudioClipStereo[] collection, ref AudioClipStereo last ) {
            if( collection == null || collection.Length < 1 ) {
                return null;
            }
            AudioClipStereo select;
            do {
                select = collection[Random.Range( 0, collection.Length )];
            } while( collection.Length > 1 && ( last != null && select.L == last.L ) );
            last = select;
            return select;
        }

        public static AudioClipStereo RandomSelect( AudioClipStereo[] collection ) {
            if( collection == null || collection.Length < 1 ) {
                return null;
            }
            var select = collection[Random.Range( 0, collection.Length )];
            return select;
        }

        /// <summary>
        /// Like the clip version, but it compares left paths and starts loading the pick. It has no
        /// empty check: Random.Range(0, 0) returns 0, and indexing an empty array throws.
        /// </summary>
        public static AudioClipStereoLoader RandomLoad( AudioClipStereoRef[] collection, ref AudioClipStereoRef last ) {
            AudioClipStereoRef select;
            do {
                select = collection[Random.Range( 0, collection.Length )];
            } while( collection.Length > 1 && ( last != null && select.L == last.L ) );
            last = select;
            return select.Load();
        }

        public static AudioClipStereoLoader RandomLoad( AudioClipStereoRef[] collection ) {
            var select = collection[Random.Range( 0, collection.Length )];
            return select.Load();
        }
    }
}
