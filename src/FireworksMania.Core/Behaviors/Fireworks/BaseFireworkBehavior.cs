/*
 * Runs a firework once its Fuse completes. Start subscribes to the fuse, and the first completion
 * starts UseAsync. UseAsync turns on a child Thruster and waits until it stops, then detonates a
 * child ExplosionBehavior and waits until it ends. Finally it destroys the firework if
 * CoreSettings.AutoDespawnFireworks is set. The waits use this object's destroy token, so
 * destroying it mid-sequence cancels them, and OnDestroy unsubscribes and raises OnDestroyed.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks
{
    public class BaseFireworkBehavior : MonoBehaviour
    {
        [SerializeField]
        private Fuse _fuse;

        /// <summary>
        /// Stops a second completion from running the sequence again.
        /// </summary>
        private bool _isUsed;

        public event Action<BaseFireworkBehavior> OnDestroyed;

        public Fuse Fuse => _fuse;

        protected virtual void Start()
        {
            // Without a fuse the firework never subscribes, so it can never be used.
            if (_fuse == null)
            {
                Debug.LogError("Missing Fuse", this);
                return;
            }

            _fuse.OnFuseCompleted += OnFuseCompleted;
        }

        private void OnFuseCompleted(Fuse fuse)
        {
            if (_isUsed)
            {
                return;
            }

            _isUsed = true;
            OnUsed();
        }

        /// <summary>
        /// Invoked when the fuse has burned, the firework does its thing and is then removed
        /// </summary>
        protected virtual async void OnUsed()
        {
            // SuppressCancellationThrow turns the cancel-on-destroy into a result instead of an
            // exception, which would otherwise escape this async void method.
            await UseAsync(this.GetCancellationTokenOnDestroy()).SuppressCancellationThrow();
        }

        private async UniTask UseAsync(CancellationToken token)
        {
            // Both parts are optional; a firework with neither goes straight to the despawn check.
            var thruster = GetComponentInChildren<Thruster>();
            if (thruster != null)
            {
                // If there is no Rigidbody here, TurnOn logs an error and IsThrusting stays false,
                // so the wait below ends at once.
                thruster.Setup(GetComponent<Rigidbody>());
                thruster.TurnOn();
                await UniTask.WaitWhile(() => thruster.IsThrusting, cancellationToken: token);
            }

            var explosion = GetComponentInChildren<ExplosionBehavior>();
            if (explosion != null)
            {
                explosion.Explode();
                await UniTask.WaitWhile(() => explosion.IsExploding, cancellationToken: token);
            }

            if (CoreSettings.AutoDespawnFireworks)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_fuse != null)
            {
                _fuse.OnFuseCompleted -= OnFuseCompleted;
            }

            OnDestroyed?.Invoke(this);
        }
    }
}
