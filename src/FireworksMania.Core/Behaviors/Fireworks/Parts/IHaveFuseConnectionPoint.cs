namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Implemented by anything that exposes a point where a fuse can be attached.
    /// </summary>
    public interface IHaveFuseConnectionPoint
    {
        IFuseConnectionPoint ConnectionPoint { get; }
    }
}
