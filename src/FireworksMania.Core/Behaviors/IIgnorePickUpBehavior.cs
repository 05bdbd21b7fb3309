namespace FireworksMania.Core.Behaviors
{
    public interface IIgnorePickUpBehavior
    {
        /// <summary>
        /// While this is true, the component asks to be left out of pick-up handling.
        /// </summary>
        bool ShouldBeIgnored { get; }
    }
}
