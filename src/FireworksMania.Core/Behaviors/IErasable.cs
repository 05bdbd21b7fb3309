/*
 * Contract for objects that can be erased.
 */
namespace FireworksMania.Core.Behaviors
{
    public interface IErasable
    {
        void Erase();
    }
}
