using UnityEngine;

namespace FireworksMania.Common.Extensions
{
    public static class AudioSourceExtensions
    {
        private const int RolloffKeyCount = 6;

        /// <summary>
        /// Replaces the rolloff with an inverse-distance curve sampled at log-spaced points. The
        /// first key at time 0 holds full volume up to minDistance.
        /// </summary>
        public static void RealisticRolloff(this AudioSource audioSource)
        {
            // The clamps prevent division by zero and keep max strictly above min, so the spacing
            // ratio stays above 1.
            float minDistance = Mathf.Max(audioSource.minDistance, 0.01f);
            float maxDistance = Mathf.Max(audioSource.maxDistance, minDistance * 1.01f);
            var keys = new Keyframe[RolloffKeyCount + 1];
            keys[0] = new Keyframe(0f, 1f);
            for (int i = 0; i < RolloffKeyCount; i++)
            {
                // For example, min 1 and max 32 give distances 1, 2, 4, 8, 16, 32, times 1/32 to
                // 1, and volumes 1, 0.5, down to 1/32.
                float distance = minDistance * Mathf.Pow(maxDistance / minDistance, i / (float)(RolloffKeyCount - 1));
                keys[i + 1] = new Keyframe(distance / maxDistance, minDistance / distance);
            }

            audioSource.rolloffMode = AudioRolloffMode.Custom;
            audioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(keys));
        }
    }
}
