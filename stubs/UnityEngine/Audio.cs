// Stand-in for Unity's audio: listener, sources, clips and mixers as plain state (no sound output).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public class AudioListener : Behaviour { }

    public class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = length;
        }
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public AudioMixerGroup outputAudioMixerGroup;
        [SerializeField] private AnimationCurve[] _customCurves = new AnimationCurve[4];
        [System.NonSerialized] private bool _playing;
        public bool isPlaying => _playing;
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            if (_customCurves == null || _customCurves.Length < 4) System.Array.Resize(ref _customCurves, 4);
            _customCurves[(int)type] = curve;
        }
        /// <summary>
        /// Only sets a flag, so isPlaying stays true until Stop, even past the end of a non-looping
        /// clip, where Unity's source stops by itself.
        /// </summary>
        public void Play() => _playing = true;
        public void Stop() => _playing = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : ScriptableObject
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
    }
}
