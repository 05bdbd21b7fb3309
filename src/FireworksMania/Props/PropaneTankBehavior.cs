/*
 * A propane tank prop collects ignition force until its threshold is used up, then launches on a
 * thruster and explodes before destroying itself. Ignite subtracts force from the remaining
 * threshold and starts LaunchAsync once that reaches zero. LaunchAsync makes the body dynamic and
 * runs the thruster until it stops, unless the remainder fell to -500 or lower. It then hides the
 * model, explodes and waits for the explosion to end. The awaits use a token tied to this object's
 * destruction, and that cancellation is suppressed.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using System.Threading;
using UnityEngine;

namespace FireworksMania.Props
{
    [RequireComponent(typeof(Rigidbody))]
    public class PropaneTankBehavior : MonoBehaviour, IIgnitable
    {
        [Header("Propane Settings")]
        [SerializeField]
        private float _ignitionThreshold = 5000f;
        /// <summary>
        /// If one ignition pushes the remaining threshold to -500 or lower, the tank skips the
        /// thruster and explodes at once.
        /// </summary>
        private float _ignitionThresholdForExplosion = -500f;

        [Header("General")]
        [SerializeField]
        private Transform _igitionPosition;
        [SerializeField]
        private GameObject _model;

        [SerializeField]
        private Thruster _thruster;
        [SerializeField]
        private ExplosionBehavior _explosion;

        private Rigidbody _rigidbody;
        private bool _isIgnited;

        private CancellationToken _cancellationToken;

        private void Awake()
        {
            if (_igitionPosition == null)
            {
                Debug.LogError("Missing Ignition position", this);
            }

            if (_thruster == null)
            {
                Debug.LogError("Missing Thruster - this is not gonna fly!", this);
            }

            if (_explosion == null)
            {
                Debug.LogError("Missing IExplosion", this);
            }

            _rigidbody = GetComponent<Rigidbody>();
            if (_rigidbody == null)
            {
                Debug.LogError("Missing Rigidbody", this);
            }

            // The token is cancelled when the GameObject is destroyed, which ends any await still
            // running in LaunchAsync.
            _cancellationToken = this.GetCancellationTokenOnDestroy();
        }

        private void Start()
        {
            _thruster.Setup(_rigidbody);
        }

        public async void Ignite(float ignitionForce)
        {
            if (!_isIgnited)
            {
                // The serialized threshold is used up as a remaining amount: 5000 minus 3000 and
                // then minus 2500 leaves -500, which ignites.
                _ignitionThreshold -= ignitionForce;
                if (_ignitionThreshold <= 0f)
                {
                    _isIgnited = true;
                    // Because this method is async void, SuppressCancellationThrow turns
                    // cancellation on destruction into a quiet return instead of an exception.
                    await LaunchAsync(_cancellationToken).SuppressCancellationThrow();
                }
            }
        }

        public void IgniteInstant()
        {
            // Passing the remaining threshold brings it to exactly 0, which ignites while staying
            // above -500, so the thruster still runs.
            Ignite(_ignitionThreshold);
        }

        private async UniTask LaunchAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _rigidbody.isKinematic = false;
            _rigidbody.useGravity = true;

            if (_ignitionThreshold > _ignitionThresholdForExplosion)
            {
                _thruster.TurnOn();
                await UniTask.WaitWhile(() => _thruster.IsThrusting, cancellationToken: token);
            }
            // Made kinematic again so the body stays in place while the explosion plays.
            _rigidbody.isKinematic = true;

            _model.SetActive(false);
            _explosion.Explode();
            await UniTask.WaitWhile(() => _explosion.IsExploding, cancellationToken: token);
            // Destroying the GameObject also cancels the token, but no await remains at this
            // point.
            Destroy(this.gameObject);
        }

        public Transform IgnitePositionTransform => _igitionPosition;

        public bool Enabled => this.enabled;
    }
}
