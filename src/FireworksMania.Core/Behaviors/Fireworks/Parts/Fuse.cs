/*
 * Implements ignition for a firework. Ignite adds up force until it reaches _ignitionThreshold,
 * and IgniteInstant skips that threshold. Either way StartBurning raises OnFuseIgnited and sets a
 * countdown that Update spends each frame, raising OnFuseCompleted once it reaches zero. IsIgnited
 * and IsUsed only ever turn from false to true, so a fuse burns once.
 */
using System;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    public class Fuse : MonoBehaviour, IIgnitable
    {
        [SerializeField, Tooltip("Ignition force needed before the fuse ignites")]
        private float _ignitionThreshold = 5f;
        [SerializeField, Tooltip("Seconds the fuse burns before it is used")]
        private float _fuseTime = 3f;
        [SerializeField, Tooltip("Where the fuse is lit, defaults to the fuse itself")]
        private Transform _ignitePositionTransform;

        /// <summary>
        /// Adds up across calls and never decays, so two hits of 3 reach a threshold of 5.
        /// </summary>
        private float _appliedIgnitionForce;
        private float _remainingFuseTime;
        private FuseConnectionPoint _connectionPoint;

        public event Action<Fuse> OnFuseIgnited;
        public event Action<Fuse> OnFuseCompleted;

        public bool IsIgnited { get; private set; }
        public bool IsUsed { get; private set; }
        public bool Enabled => enabled;
        /// <summary>
        /// Falls back to the fuse's own transform when no ignite position is assigned.
        /// </summary>
        public Transform IgnitePositionTransform => _ignitePositionTransform != null ? _ignitePositionTransform : transform;

        public IFuseConnectionPoint ConnectionPoint
        {
            get
            {
                if (_connectionPoint == null)
                {
                    // Searched lazily, inactive children included, then cached; if none exists it
                    // stays null and the search repeats on the next access.
                    _connectionPoint = GetComponentInChildren<FuseConnectionPoint>(true);
                }

                return _connectionPoint;
            }
        }

        public void Ignite(float ignitionForce)
        {
            // A disabled fuse ignores force, but IgniteInstant still lights it.
            if (IsIgnited || IsUsed || !enabled)
            {
                return;
            }

            _appliedIgnitionForce += ignitionForce;
            if (_appliedIgnitionForce >= _ignitionThreshold)
            {
                StartBurning();
            }
        }

        public void IgniteInstant()
        {
            if (IsIgnited || IsUsed)
            {
                return;
            }

            StartBurning();
        }

        private void StartBurning()
        {
            IsIgnited = true;
            _remainingFuseTime = _fuseTime;
            OnFuseIgnited?.Invoke(this);
        }

        private void Update()
        {
            if (!IsIgnited || IsUsed)
            {
                return;
            }

            // Update only runs while the component is enabled, so disabling a burning fuse pauses
            // its countdown.
            _remainingFuseTime -= Time.deltaTime;
            if (_remainingFuseTime <= 0f)
            {
                // Set before the event, so handlers already see the fuse as used.
                IsUsed = true;
                OnFuseCompleted?.Invoke(this);
            }
        }
    }
}
