/*
 * Holds the settings for one mod sound as serialized fields exposed through read-only properties.
 */
using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A sound from a mod, it becomes a sound group named like this asset
    /// </summary>
    [CreateAssetMenu(fileName = "New Game Sound Definition", menuName = "Fireworks Mania/Game Sound Definition")]
    public class GameSoundDefinition : ScriptableObject
    {
        [SerializeField] private AudioClip[] _audioVariationClips;
        /// <summary>
        /// Range limits the inspector slider to 0 through 1.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _volume = 1f;
        /// <summary>
        /// Distances are whole numbers, with defaults of 1 and 500.
        /// </summary>
        [SerializeField] private int _minDistance = 1;
        [SerializeField] private int _maxDistance = 500;

        /// <summary>
        /// Fields below this header default to 0 when left untouched.
        /// </summary>
        [Header("Optional")]
        [SerializeField] private float _randomPitchMin;
        [SerializeField] private float _randomPitchMax;
        [SerializeField] private float _fadeInTime;
        [SerializeField] private float _fadeOutTime;

        public AudioClip[] AudioVariationClips => _audioVariationClips;
        public float Volume => _volume;
        public int MinDistance => _minDistance;
        public int MaxDistance => _maxDistance;
        public float RandomPitchMin => _randomPitchMin;
        public float RandomPitchMax => _randomPitchMax;
        public float FadeInTime => _fadeInTime;
        public float FadeOutTime => _fadeOutTime;
    }
}
