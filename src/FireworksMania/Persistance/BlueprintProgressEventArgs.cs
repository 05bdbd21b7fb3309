/*
 * Immutable progress report holding the fraction reached and whether the load exceeded the
 * boosting limit.
 */
using FireworksMania.Core.Persistence;

namespace FireworksMania.Persistance
{
    public struct BlueprintProgressEventArgs
    {
        public BlueprintProgressEventArgs(float value, bool isLongerLoading)
        {
            this.Value = value;
            this.IsLongerLoading = isLongerLoading;
        }

        public float Value { get; }
        public bool IsLongerLoading { get; }
    }
}
