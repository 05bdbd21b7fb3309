/*
 * Tracks health for an object and destroys its GameObject once damage brings health down to zero.
 */
using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    [DisallowMultipleComponent]
    public class DestructibleBehavior : MonoBehaviour, IDestructible
    {
        [SerializeField]
        private float _health = 100f;

        public float Health => _health;

        public void ApplyDamage(float damage)
        {
            // Clamped at 0, so 30 health taking 50 damage ends at 0, not -20.
            _health = Mathf.Max(0f, _health - damage);
            if (_health <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
