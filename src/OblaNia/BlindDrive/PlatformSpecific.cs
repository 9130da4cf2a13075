/*
 * Deactivates its game object on Awake unless the Platform flags set in the inspector include
 * Mobile, so the object stays active only when it is marked for mobile.
 */
using UnityEngine;

namespace OblaNia.BlindDrive {
    public class PlatformSpecific : MonoBehaviour {
        [EnumFlags]
        public Platform Platform;

        public bool IsAvailable { get { return Platform.HasFlag(Platform.Mobile); } }

        private void Awake () {
            if (!IsAvailable) {
                gameObject.SetActive (false); 
            }
        }
    }

    [System.Flags]
    public enum Platform {
        Mobile = 1
    }
}
