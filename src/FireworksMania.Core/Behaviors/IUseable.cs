/*
 * Contract for usable objects: paired begin and end calls, plus flags for how the use is shown.
 */
namespace FireworksMania.Core.Behaviors
{
    public interface IUseable
    {
        void BeginUse();
        void EndUse();
        bool IsInUse { get; }
        bool ShowInteractionUI { get; }
        bool ShowHighlight { get; }
        string CustomText { get; }
    }
}
