/*
 * Keeps a heat value on a prop that rises through ApplyFireForce and cools each frame, and keeps a
 * matching number of pooled fire effects burning at chosen positions. ApplyFireForce enables the
 * component. Update then cools the heat and compares the target fire count with the active list,
 * either spawning fires or starting a coroutine that extinguishes and pools the surplus. The
 * component disables itself once the heat is zero, so Update runs only while something is heated.
 * Fire positions come from the inspector or are created in Awake as child objects inside the mesh
 * bounds.
 */
using DestroyIt;
using FireworksMania.Core.Behaviors;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FireworksMania.Props
{
    public class FlammableBehavior : MonoBehaviour, IFlammable
    {
        [Header("Flammable Settings")]
        [SerializeField, Tooltip("If more than this threshold of force is applied, this will burst into fire. If below fire will be put out.")]
        private float _flammableThreshold = 1000f;

        [SerializeField, Tooltip("This is the amount, per second, the flammable object till cool down.")]
        private float _flammableCooldownPerSecond = 25f;

        [SerializeField]
        private Transform[] _potentialFirePositions;
        [SerializeField]
        private FireBehavior _firePrefab;
        [SerializeField]
        private FireBehavior _largeFirePrefab;

        private float _maxFlammableAmount;
        /// <summary>
        /// Heat value, held between 0 and _maxFlammableAmount by ApplyFireForce.
        /// </summary>
        private float _currentFlammableAmount;
        /// <summary>
        /// New fires are appended and stopped fires are taken from the end, so the newest fires go
        /// out first.
        /// </summary>
        private List<FireBehavior> _currentActiveFires = new List<FireBehavior>();

        private void Awake()
        {
            if (_firePrefab == null)
            {
                Debug.LogError("Missing Fire prefab", this);
            }

            if (_potentialFirePositions == null || _potentialFirePositions.Length == 0)
            {
                _potentialFirePositions = GenerateRandomFirePositions();
            }

            // With the default threshold of 1000 the cap is 2500, so heat ranges from 0 to 2500.
            _maxFlammableAmount = _flammableThreshold * 2.5f;
        }

        private Transform[] GenerateRandomFirePositions()
        {
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                return new Transform[] { transform };  // Return the transform of this object if there is no MeshRenderer
            }

            // The bounds diagonal is divided by ten, clamped to 1..5 and truncated: a 23 unit
            // diagonal gives 2.3 and then 2 positions, and anything under 20 gives 1.
            int numberOfFirePositions = (int)Mathf.Clamp(meshRenderer.bounds.size.magnitude / 10f, 1, 5);  // Adjust the number of fire positions based on the object's size
            Transform[] firePositions = new Transform[numberOfFirePositions];

            for (int i = 0; i < numberOfFirePositions; i++)
            {
                Vector3 randomPosition = GetRandomPointInsideBounds(meshRenderer);  // Get a random position within the bounds
                GameObject firePositionObject = new GameObject("FirePosition");
                firePositionObject.transform.position = randomPosition;
                // SetParent keeps the world position by default, so the point stays where it was
                // sampled and then moves with the prop.
                firePositionObject.transform.SetParent(transform);  // Parent the generated position to the object
                firePositions[i] = firePositionObject.transform;
            }
            return firePositions;
        }

        private Vector3 GetRandomPointInsideBounds(MeshRenderer meshRenderer)
        {
            Bounds bounds = meshRenderer.bounds;
            // The bounds are world-space and axis-aligned, so a sampled point can lie outside the
            // mesh surface itself.
            Vector3 extents = bounds.size / 2;  // Half-size of the bounding box
            return bounds.center + new Vector3(
                Random.Range(-extents.x, extents.x),
                Random.Range(-extents.y, extents.y),
                Random.Range(-extents.z, extents.z)
            );
        }

        public void ApplyFireForce(float fireForce)
        {
            // Re-enabling lets Update resume, because Update switches the component off once the
            // prop has cooled.
            enabled = true;
            _currentFlammableAmount = Mathf.Clamp(_currentFlammableAmount + fireForce, 0, _maxFlammableAmount);
        }

        private void Update()
        {
            UpdateCurrentFlammableAmount();
            UpdateNumberOfActiveFires();
        }

        private void UpdateNumberOfActiveFires()
        {
            int targetNumberOfFires = CalculateTargetNumberOfFires();
            if (targetNumberOfFires > _currentActiveFires.Count)
            {
                int numberOfFiresToStart = targetNumberOfFires - _currentActiveFires.Count;
                StartActiveFires(numberOfFiresToStart);
            }
            else if (targetNumberOfFires < _currentActiveFires.Count)
            {
                int numberOfFiresToStop = _currentActiveFires.Count - targetNumberOfFires;
                // A coroutine runs synchronously up to its first yield, so the surplus fires leave
                // the list at once and the next frame already counts without them.
                StartCoroutine(StopActiveFires(numberOfFiresToStop));
            }
        }

        private IEnumerator StopActiveFires(int numberOfFiresToStop)
        {
            List<FireBehavior> firesToStop = _currentActiveFires.GetRange(_currentActiveFires.Count - numberOfFiresToStop, numberOfFiresToStop);
            _currentActiveFires.RemoveRange(_currentActiveFires.Count - numberOfFiresToStop, numberOfFiresToStop);
            // Reversed so that the most recently started fire is extinguished first.
            firesToStop.Reverse();
            for (int i = 0; i < numberOfFiresToStop; i++)
            {
                FireBehavior fireToStop = firesToStop[i];
                if (fireToStop != null)
                {
                    // Each fire finishes extinguishing before it goes back to the pool and before
                    // the next fire starts.
                    yield return fireToStop.ExtinguishFire(false);
                    DestroyIt.ObjectPool.Instance.PoolObject(fireToStop.gameObject);
                }
            }
        }

        private void StartActiveFires(int numberOfFiresToStart)
        {
            for (int i = 0; i < numberOfFiresToStart; i++)
            {
                FireBehavior firePrefabToSpawn = GetFirePrefabToSpawn();
                // Positions are picked at random with repeats, so several fires can share one
                // position.
                Transform firePositionTransform = GetFirePositionTransform();
                GameObject fire = DestroyIt.ObjectPool.Instance.Spawn(firePrefabToSpawn.gameObject, Vector3.zero, firePositionTransform.rotation, firePositionTransform);
                FireBehavior fireBehavior = fire.GetComponent<FireBehavior>();
                fireBehavior.IgniteFire();
                _currentActiveFires.Add(fireBehavior);
            }
        }

        private Transform GetFirePositionTransform()
        {
            // Random.Range with int arguments excludes the maximum, so the index stays inside the
            // array.
            return _potentialFirePositions[Random.Range(0, _potentialFirePositions.Length)];
        }

        private FireBehavior GetFirePrefabToSpawn()
        {
            // With 5 positions, 5 / 2 is 2 in integer division, so from the third fire on the
            // large prefab is used if one is set.
            if (_largeFirePrefab != null && _currentActiveFires.Count >= _potentialFirePositions.Length / 2)
            {
                return _largeFirePrefab;
            }
            return _firePrefab;
        }

        private int CalculateTargetNumberOfFires()
        {
            if (_currentFlammableAmount <= 0 || _currentFlammableAmount < _flammableThreshold)
            {
                // Below the threshold no fire burns at all.
                return 0;
            }

            // If the max is reached or exceeded max number of fires, then we just return the max number of fires
            float maxThresholdBeforeMaxFireDisplayed = _maxFlammableAmount - (_flammableThreshold * 0.5f);
            // With the defaults this cutoff is 2500 - 500 = 2000, so heat between 2000 and the
            // 2500 cap lights as many fires as there are positions.
            if (_currentFlammableAmount >= maxThresholdBeforeMaxFireDisplayed)
            {
                return _potentialFirePositions.Length;
            }

            // Otherwise fires scale with heat per threshold: 1600 / 1000 rounds to 2, which can
            // exceed the number of positions and reuse some of them.
            return Mathf.RoundToInt(_currentFlammableAmount / _flammableThreshold);
        }

        private void UpdateCurrentFlammableAmount()
        {
            // Decrease the flammable amount over time
            if (_currentFlammableAmount > 0)
            {
                // The default cooldown of 25 per second takes a full 2500 down to zero in 100
                // seconds.
                _currentFlammableAmount = Mathf.Clamp(_currentFlammableAmount - (_flammableCooldownPerSecond * Time.deltaTime), 0, 100000);
            }
            else
            {
                // When heat first hits zero, the same frame already targeted zero fires, so
                // disabling here leaves no fire count pending.
                enabled = false;
            }
        }
    }
}
