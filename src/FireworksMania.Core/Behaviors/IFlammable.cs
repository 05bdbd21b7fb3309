namespace FireworksMania.Core.Behaviors
{
    public interface IFlammable
    {
        /// <summary>
        /// The fire force is passed through as a raw float, and each implementer decides its scale.
        /// </summary>
        void ApplyFireForce(float fireForce);
    }
}
