/*
 * Lets an object be erased, which destroys its whole GameObject.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    [DisallowMultipleComponent]
    public class ErasableBehavior : MonoBehaviour, IErasable
    {
        public void Erase()
        {
            Destroy(gameObject);
        }
    }
}
