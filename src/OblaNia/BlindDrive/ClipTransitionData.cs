/*
 * Serializable settings read by AudioChannelPool: which kind of transition runs, the clip
 * transition's clips, fade phases and volumes, and the list of curve transitions.
 */
using UnityEngine;

namespace OblaNia.BlindDrive {
    [System.Serializable]
    public enum AudioTransitionType {
        None,
        Clip,
        Curve
    }

    [System.Serializable]
    public class AudioTransition {
        public AudioTransitionType TransitionType;
        public ClipTransitionData ClipTransition;
        public CurveTransitionData[] CurveTransitions;
    }

    [System.Serializable]
    public class ClipTransitionData {
        public AudioClip[] TransitionClips;
        public AudioClipStereo[] TransitionClipsStereo;
        /// <summary>
        /// Zero skips the fade-in phase.
        /// </summary>
        public float InTime;
        public FadeType InFade;
        public float OutTime;
        public FadeType OutFade;
        public float TransitionVolume = 1f;
        public float OutBaseVolume = 1f;
    }

    /// <summary>
    /// In AudioChannelPool, None fades both the outgoing sounds and the transition clip, not
    /// neither.
    /// </summary>
    [System.Serializable]
    public enum FadeType {
        None,
        FadeBase,
        FadeTransition
    }
}
