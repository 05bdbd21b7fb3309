// Stand-in for Dark Tonic's Master Audio: records what plays and stops, keeps the sound groups and the listener.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundRecord
    {
        public string Group;
        public Vector3 Position;
        public Transform Transform;
        public bool Follow;
        public float Volume;
        public float? Pitch;
        public float Delay;
        public bool GroupExists;
    }

    public class MasterAudio : MonoBehaviour
    {
        public static readonly List<SoundRecord> Played = new List<SoundRecord>();
        public static readonly List<SoundRecord> Stopped = new List<SoundRecord>();
        public static int StopEverythingCount { get; private set; }
        public static AudioListener CurrentListener { get; private set; }
        public static MasterAudio Instance { get; private set; }
        private static readonly Dictionary<string, MasterAudioGroup> s_groups = new Dictionary<string, MasterAudioGroup>();

        public List<GroupBus> groupBuses = new List<GroupBus>();

        static MasterAudio()
        {
            Engine.Resetting += () =>
            {
                Played.Clear();
                Stopped.Clear();
                s_groups.Clear();
                StopEverythingCount = 0;
                CurrentListener = null;
                Instance = null;
            };
        }

        public static List<GroupBus> GroupBuses => Instance != null ? Instance.groupBuses : new List<GroupBus>();

        public List<string> GroupNames => new List<string>(s_groups.Keys);

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Nothing plays in this stub: the call only appends a SoundRecord to Played, ignoring
        /// variationName and timeToSchedulePlay, unlike Master Audio, which plays a variation of
        /// the group.
        /// </summary>
        public static void PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
        {
            Record(sType, sourcePosition, null, false, volumePercentage, pitch, delaySoundTime);
        }

        public static void PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
        {
            Record(sType, sourceTrans != null ? sourceTrans.position : Vector3.zero, sourceTrans, true, volumePercentage, pitch, delaySoundTime);
        }

        public static void PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
        {
            Record(sType, sourceTrans != null ? sourceTrans.position : Vector3.zero, sourceTrans, false, volumePercentage, pitch, delaySoundTime);
        }

        private static void Record(string group, Vector3 position, Transform transform, bool follow, float volume, float? pitch, float delay)
        {
            Played.Add(new SoundRecord { Group = group, Position = position, Transform = transform, Follow = follow, Volume = volume, Pitch = pitch, Delay = delay, GroupExists = GrabGroup(group, false) != null });
        }

        /// <summary>
        /// Only records the request in Stopped here, unlike Master Audio, which stops the group's
        /// voices on that transform.
        /// </summary>
        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
            Stopped.Add(new SoundRecord { Group = sType, Transform = sourceTrans, Position = sourceTrans != null ? sourceTrans.position : Vector3.zero, GroupExists = GrabGroup(sType, false) != null });
        }

        /// <summary>
        /// Only counts calls in this stub, unlike Master Audio, which stops all playing sounds.
        /// </summary>
        public static void StopEverything()
        {
            StopEverythingCount++;
        }

        public static void AudioListenerChanged(AudioListener listener)
        {
            CurrentListener = listener;
        }

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            if (sType != null && s_groups.TryGetValue(sType, out var group) && group != null)
            {
                return group;
            }
            if (logIfMissing)
            {
                Debug.LogError($"Could not grab Sound Group '{sType}' because it does not exist in this scene.");
            }
            return null;
        }

        public static void DeleteSoundGroup(string sType)
        {
            var group = GrabGroup(sType, false);
            s_groups.Remove(sType);
            if (group != null)
            {
                Destroy(group.gameObject);
            }
        }

        internal static void RegisterGroup(MasterAudioGroup group)
        {
            if (GrabGroup(group.name, false) == null)
            {
                s_groups[group.name] = group;
            }
        }

        internal static void UnregisterGroup(MasterAudioGroup group)
        {
            if (s_groups.TryGetValue(group.name, out var existing) && ReferenceEquals(existing, group))
            {
                s_groups.Remove(group.name);
            }
        }
    }

    [Serializable]
    public class GroupBus
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class SoundGroupAttribute : Attribute
    {
    }
}
