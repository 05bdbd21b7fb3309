namespace FireworksMania.Core.Behaviors
{
    public interface IDestructible
    {
        /// <summary>
        /// Implementers decide how damage accumulates. No range or sign is enforced here.
        /// </summary>
        void ApplyDamage(float damage);
    }
}
