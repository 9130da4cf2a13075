using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace OblaNia.BlindDrive {
    /// <summary>
    /// An approaching car, heard from its side. Game spawns it and sets Side, BufferTime and Prefab
    /// before its Start. It waits BufferTime while its drive clip loads, then approaches for
    /// ApproachTime; on arrival it hits the player unless the player steers to the other side, in
    /// which case it scores. It destroys itself once its sound has ended.
    /// </summary>
    public class Car : MonoBehaviour {
        public float ApproachTime = 3f;
        public int Points = 1;
        public AudioClipStereoRef[] DriveClips;
        public AudioMixerGroup MixerGroup;

        public Side Side { get; set; }
        public float BufferTime { get; set; }
        public Car Prefab { get; set; }
        public CarState State { get; private set; }
        public float ApproachStartTime { get; private set; }
        public string DriveClipName { get; private set; }

        // Kept on the prefab, so the next car of the same kind does not repeat the last drive clip.
        private AudioClipStereoRef _lastDriveClip;

        private AudioClipStereo _clip;
        private AudioSourceStereo _channel;

        // Time.time is scaled game time, so the car's timing stands still while the game is paused.
        IEnumerator Start() {
            float bufferStart = Time.time;
            var owner = Prefab != null ? Prefab : this;
            var loader = AudioClipStereo.RandomLoad(DriveClips, ref owner._lastDriveClip);
            while (Time.time - bufferStart < BufferTime || !loader.IsReady) {
                yield return null;
            }

            _clip = loader.CreateClip();
            DriveClipName = _clip.L.name;
            _channel = Game.current.CarSfxPoolStereo.AcquireChannelStereo(_clip, MixerGroup);
            _channel.Pan(Side);
            _channel.Play();
            State = CarState.Approaching;
            ApproachStartTime = Time.time;
            while (Time.time - ApproachStartTime < ApproachTime) {
                yield return null;
            }

            Arrive();
            State = CarState.Done;
            while (HasChannel && _channel.isPlaying) {
                yield return null;
            }
            Destroy(gameObject);
        }

        void Arrive() {
            var dodgeSide = Side == Side.Left ? Side.Right : Side.Left;
            if (Player.current.SteerSide == dodgeSide) {
                Game.current.RegisterPoints(Points);
            } else if (!Game.current.GodMode) {
                Game.current.RegisterHit(this, Side);
            }
        }

        // The pool may have handed the channel on to a newer car.
        bool HasChannel { get { return _channel != null && _channel.clip == _clip; } }

        void OnDestroy() {
            if (HasChannel) {
                _channel.Stop();
            }
        }
    }

    public enum CarState {
        Buffering,
        Approaching,
        Done
    }

    [System.Serializable]
    public class CarGroup {
        public float Weight = 1f;
        public Car[] Prefabs;
    }
}
