/*
 * Stores Resources paths for a left and a right clip. Load starts asynchronous loads of both and
 * returns a loader; callers poll IsReady, then call CreateClip to build the AudioClipStereo.
 */
using System.IO;
using UnityEngine;
namespace OblaNia.BlindDrive {
    [System.Serializable]
    public class AudioClipStereoRef {
        public string L;
        public string R;

        public AudioClipStereoLoader Load() {
            return new AudioClipStereoLoader {
                Ref = this,
                L = Resources.LoadAsync<AudioClip>( FormatPath( L ) ),
                R = Resources.LoadAsync<AudioClip>( FormatPath( R ) )
            };
        }

        /// <summary>
        /// Resources.LoadAsync expects paths without an extension, so any extension is dropped. For
        /// example, "sfx/engine.wav" becomes "sfx/engine" and "engine.wav" becomes "engine".
        /// </summary>
        private static string FormatPath( string path ) {
            if( !Path.HasExtension( path ) )
                return path;
            return Path.ChangeExtension( path, null );
        }
    }

    public class AudioClipStereoLoader {

        public AudioClipStereoRef Ref;
        public ResourceRequest L;
        public ResourceRequest R;

        /// <summary>
        /// True only once both requests finish; it says nothing about whether the assets were
        /// found.
        /// </summary>
        public bool IsReady {
            get {
                return L.isDone && R.isDone;
            }
        }

        public AudioClipStereo CreateClip() {
            // Throws if either side's asset is null, for example when a path matches no clip; the
            // message names only the left path.
            if( L.asset == null || R.asset == null ) {
                throw new System.Exception( string.Format( "Clip not loaded: \"{0}\"", Ref.L ) );
            }
            return new AudioClipStereo { L = (AudioClip)L.asset, R = (AudioClip)R.asset };
        }
    }
}
