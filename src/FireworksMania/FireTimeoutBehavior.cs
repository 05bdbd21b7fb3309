/*
 * Extinguishes the sibling FireBehavior a fixed number of seconds, 30 by default, after this
 * component starts.
 */
using FireworksMania.Props;
using UnityEngine;

namespace FireworksMania
{
    [RequireComponent(typeof(FireBehavior))]
    public class FireTimeoutBehavior : MonoBehaviour
    {
        [SerializeField]
        private float _timeOutInSeconds = 30f;
        private FireBehavior _fireBehavior;

        private void Start()
        {
            _fireBehavior = GetComponent<FireBehavior>();
            // nameof keeps the scheduled name in step with the method, and the countdown begins at
            // Start.
            this.Invoke(nameof(ExtinguishFire), _timeOutInSeconds);
        }

        private void ExtinguishFire()
        {
            _fireBehavior.ExtinguishFire(true);
        }
    }
}
