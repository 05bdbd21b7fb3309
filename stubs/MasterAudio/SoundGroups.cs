// Stand-in for Master Audio's sound groups: groups, dynamic group creators and their variations, ambient sounds.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudioGroup : MonoBehaviour
    {
        public enum VariationMode { Normal, LoopedChain, Dialog }
        public enum LimitMode { None, FrameBased, TimeBased }

        public int busIndex;
        public float groupMasterVolume = 1f;
        public VariationMode curVariationMode;
        public LimitMode limitMode;
        public List<AudioClip> clips = new List<AudioClip>();

        private void Awake()
        {
            MasterAudio.RegisterGroup(this);
        }

        private void OnDestroy()
        {
            MasterAudio.UnregisterGroup(this);
        }
    }

    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public bool createOnAwake = true;
        public bool removeGroupsOnSceneChange = true;
        public List<GroupBus> groupBuses = new List<GroupBus>();
        private readonly List<MasterAudioGroup> _createdGroups = new List<MasterAudioGroup>();

        private void Start()
        {
            if (createOnAwake)
            {
                CreateItems();
            }
        }

        /// <summary>
        /// This stub copies only bus index, volume, variation mode, limit mode and clips;
        /// occlusion, polyphony limits, weights, random pitch and fades are dropped. Master Audio,
        /// by contrast, builds full variation objects that use those settings.
        /// </summary>
        public void CreateItems()
        {
            foreach (Transform child in transform)
            {
                var dynamicGroup = child.GetComponent<DynamicSoundGroup>();
                if (dynamicGroup == null)
                {
                    continue;
                }
                if (MasterAudio.GrabGroup(child.name, false) != null)
                {
                    Debug.LogWarning($"Sound Group '{child.name}' already exists, not creating it again.");
                    continue;
                }
                var parent = MasterAudio.Instance != null ? MasterAudio.Instance.transform : null;
                var groupObject = new GameObject(child.name);
                groupObject.transform.SetParent(parent, false);
                if (parent == null)
                {
                    DontDestroyOnLoad(groupObject);
                }
                var group = groupObject.AddComponent<MasterAudioGroup>();
                group.busIndex = dynamicGroup.busIndex;
                group.groupMasterVolume = dynamicGroup.groupMasterVolume;
                group.curVariationMode = dynamicGroup.curVariationMode;
                group.limitMode = dynamicGroup.limitMode;
                foreach (var variation in dynamicGroup.groupVariations)
                {
                    if (variation != null && variation.VarAudio != null)
                    {
                        group.clips.Add(variation.VarAudio.clip);
                    }
                }
                MasterAudio.RegisterGroup(group);
                _createdGroups.Add(group);
            }
        }

        private void OnDestroy()
        {
            if (!removeGroupsOnSceneChange)
            {
                return;
            }
            foreach (var group in _createdGroups)
            {
                if (group != null && MasterAudio.GrabGroup(group.name, false) == group)
                {
                    MasterAudio.DeleteSoundGroup(group.name);
                }
            }
        }
    }

    public class DynamicSoundGroup : MonoBehaviour
    {
        public int busIndex;
        public bool isUsingOcclusion;
        public MasterAudioGroup.VariationMode curVariationMode;
        public bool limitPolyphony;
        public int voiceLimitCount = 1;
        public MasterAudioGroup.LimitMode limitMode;
        public int limitPerXFrames = 1;
        public float groupMasterVolume = 1f;
        public bool useClipAgePriority;
        public List<DynamicGroupVariation> groupVariations = new List<DynamicGroupVariation>();
    }

    public class DynamicGroupVariation : MonoBehaviour
    {
        public int weight = 1;
        public bool useRandomPitch;
        public float randomPitchMin;
        public float randomPitchMax;
        public bool useFades;
        public float fadeInTime;
        public float fadeOutTime;
        private AudioSource _varAudio;

        public AudioSource VarAudio
        {
            get
            {
                if (_varAudio == null)
                {
                    _varAudio = GetComponent<AudioSource>();
                }
                return _varAudio;
            }
        }
    }

    public class AmbientSound : MonoBehaviour
    {
        [SoundGroup]
        public string AmbientSoundGroup;

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(AmbientSoundGroup))
            {
                MasterAudio.PlaySound3DFollowTransformAndForget(AmbientSoundGroup, transform);
            }
        }

        private void OnDisable()
        {
            if (!string.IsNullOrEmpty(AmbientSoundGroup))
            {
                MasterAudio.StopSoundGroupOfTransform(transform, AmbientSoundGroup);
            }
        }
    }
}
