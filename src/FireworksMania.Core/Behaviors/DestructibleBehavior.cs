using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    [DisallowMultipleComponent]
    public class DestructibleBehavior : MonoBehaviour, IDestructible
    {
        [SerializeField]
        private float _health = 100f;

        private bool _isDestroyed;

        public float Health => _health;

        public void ApplyDamage(float damage)
        {
            if (_isDestroyed || damage <= 0f)
            {
                return;
            }

            _health = Mathf.Max(0f, _health - damage);
            if (_health <= 0f)
            {
                _isDestroyed = true;
                Destroy(gameObject);
            }
        }
    }
}
