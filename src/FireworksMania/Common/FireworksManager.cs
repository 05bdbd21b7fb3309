/*
 * Scene-wide singleton that spawns objects under its own transform and batches physics requests
 * from fireworks. Explosion and ignition requests arrive through the typed messenger, the legacy
 * string-keyed messenger or direct public calls, and are queued in dictionaries keyed by target.
 * Repeated requests for the same target before processing have their forces summed. FixedUpdate
 * applies and empties the whole explosion queue each physics step, while Update ignites at most
 * five queued ignitables per frame and skips frames slower than 0.1 s. Both loops check the
 * CoreSettings toggles, and the Instance accessor finds or creates a manager on demand.
 */
#pragma warning disable 618 // Mute obsoletion warnings because legacy events needs this to work
// ReSharper disable CheckNamespace // Mute namespace warnings because we can't break legacy namespaces

using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Persistance;
using UnityEngine;
using Messenger = FireworksMania.Core.Common.Messenger;

namespace FireworksMania.Common
{
    /// <summary>
    /// RequireComponent makes Unity add a BlueprintManager alongside this component; Awake caches
    /// it and the BlueprintManager accessor returns it.
    /// </summary>
    [RequireComponent(typeof(BlueprintManager))]
    public class FireworksManager : MonoBehaviour
    {
        // Explosion stuff
        private readonly Dictionary<Rigidbody, RigidBodyExplosionForceQueueItem> _explosionForceDictionary = new Dictionary<Rigidbody, RigidBodyExplosionForceQueueItem>();
        /// <summary>
        /// Holds at most one pending ignition per ignitable; because the queue item is an immutable
        /// struct, an update replaces the value instead of editing it.
        /// </summary>
        private readonly Dictionary<IIgnitable, IgnitableQueueItem> _ignitableDictionary = new Dictionary<IIgnitable, IgnitableQueueItem>();

        private BlueprintManager _blueprintmanager;

        // Spawning
        private readonly Vector3 _spawnScaleEffectStrength = new Vector3(0.1f, 0.1f, 0.1f);
        /// <summary>
        /// Together with _spawnScaleEffectStrength, gives DoSpawnScaleEffect a punch of 0.1 on each
        /// axis lasting 0.2 s.
        /// </summary>
        private readonly float _spawnScaleEffectDuration = 0.2f;

        /// <summary>
        /// Backing field for Instance, set either by Awake or lazily by the accessor.
        /// </summary>
        private static FireworksManager _instance;

        #region MonoBehaviour
        private void Awake()
        {
            // The first manager is kept; a later one destroys its own GameObject, children
            // included.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }

            _blueprintmanager = GetComponent<BlueprintManager>();
            if (_blueprintmanager == null)
            {
                Debug.LogError("Missing 'BlueprintManager'", this);
                return;
            }
        }

        private void Start()
        {
            // Registered in Start and removed in OnDestroy; typed and legacy messages both feed
            // the same ApplyExplosionForce and ApplyIgnitableForce queues.
            Core.Messaging.Messenger.AddListener<MessengerEventApplyExplosionForce>(FireworksManager_ApplyExplosionForce);
            Core.Messaging.Messenger.AddListener<MessengerEventApplyIgnitableForce>(FireworksManager_ApplyIgnitableForce);
            
            // Legacy support
            Messenger.AddListener<Core.Common.MessengerEventApplyExplosionForce>("ApplyExplosionForce",
                OnApplyExplosionForceLegacy);
            Messenger.AddListener<Core.Common.MessengerEventApplyIgnitableForce>("ApplyIgnitableForce", 
                OnApplyIgnitableForceLegacy);
        }

        private void FireworksManager_ApplyIgnitableForce(MessengerEventApplyIgnitableForce arg)
        {
            ApplyIgnitableForce(arg.Ignitable, arg.IgnitionForce);
        }

        private void FireworksManager_ApplyExplosionForce(MessengerEventApplyExplosionForce arg)
        {
            ApplyExplosionForce(arg.RigidBody, arg.ActualExplosionForce, arg.Position, arg.Range, arg.UpwardsModifier, arg.ForceMode);
        }

        private void OnDestroy()
        {
            Core.Messaging.Messenger.RemoveListener<MessengerEventApplyExplosionForce>(FireworksManager_ApplyExplosionForce);
            Core.Messaging.Messenger.RemoveListener<MessengerEventApplyIgnitableForce>(FireworksManager_ApplyIgnitableForce);
            Messenger.RemoveListener<Core.Common.MessengerEventApplyExplosionForce>("ApplyExplosionForce", OnApplyExplosionForceLegacy);
            Messenger.RemoveListener<Core.Common.MessengerEventApplyIgnitableForce>("ApplyIgnitableForce", OnApplyIgnitableForceLegacy);
        }

        [System.Obsolete]
        private void OnApplyIgnitableForceLegacy(Core.Common.MessengerEventApplyIgnitableForce args)
        {
            ApplyIgnitableForce(args.Ignitable, args.IgnitionForce);
        }

        [System.Obsolete]
        private void OnApplyExplosionForceLegacy(Core.Common.MessengerEventApplyExplosionForce args)
        {
            ApplyExplosionForce(args.RigidBody, args.ActualExplosionForce, args.Position, args.Range, args.UpwardsModifier, args.ForceMode);
        }

        #endregion
        /// <summary>
        /// Instantiates the prefab as a child of the manager so ClearFireworks can remove it later;
        /// animate adds the punch-scale effect, and the new instance is returned either way.
        /// </summary>
        public GameObject Spawn(GameObject prefabToSpawn, Vector3 position, Quaternion rotation, bool animate = true)
        {
            var newSpawnObject = Instantiate(prefabToSpawn,
                position,
                rotation,
                transform);

            if (animate)
            {
                DoSpawnScaleEffect(newSpawnObject.transform);
            }

            return newSpawnObject;
        }

        private void DoSpawnScaleEffect(Transform transform)
        {
            // DOKill(true) completes any tween already running on the transform, so the punch
            // starts from the finished scale instead of stacking on a half-done tween.
            transform.DOKill(true);
            // Punch of 0.1 per axis over 0.2 s with 10 vibrations and elasticity 0.5.
            transform.DOPunchScale(_spawnScaleEffectStrength, _spawnScaleEffectDuration, 10, 0.5f);
        }

        public void ClearFireworks()
        {
            // Unity defers Destroy to the end of the frame, so every direct child is still
            // enumerable while the loop destroys them.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }

        #region Ignition Force

        /// <summary>
        /// Forces for the same ignitable add up until Update consumes the entry; for example, calls
        /// with 3 and then 4 leave a single entry with force 7.
        /// </summary>
        public void ApplyIgnitableForce(IIgnitable ignitable, float ignitionForce)
        {
            if (!_ignitableDictionary.ContainsKey(ignitable))
            {
                _ignitableDictionary.Add(ignitable, new IgnitableQueueItem(ignitable, ignitionForce));
                return;
            }

            var queueItem = _ignitableDictionary[ignitable];
            var newIgnitionForce = queueItem.IgnitionForce + ignitionForce;
            _ignitableDictionary[ignitable] = new IgnitableQueueItem(ignitable, newIgnitionForce);
        }

        private struct IgnitableQueueItem
        {
            public IgnitableQueueItem(IIgnitable ignitable, float ignitionForce)
            {
                Ignitable = ignitable;
                IgnitionForce = ignitionForce;
            }

            public IIgnitable Ignitable { get; }
            public float IgnitionForce { get; }
        }

        #endregion

        #region Explosion Force

        /// <summary>
        /// The force is summed, but position, range, upwards modifier and force mode come from the
        /// latest call; for example, 100 at point A followed by 50 at point B applies 150 from B.
        /// </summary>
        public void ApplyExplosionForce(Rigidbody rigidBody, float actualExplosionForce, Vector3 position, float range, float upwardsmodifier, ForceMode forceMode)
        {
            if (!_explosionForceDictionary.ContainsKey(rigidBody))
            {
                _explosionForceDictionary.Add(rigidBody, new RigidBodyExplosionForceQueueItem(rigidBody, actualExplosionForce, position, range, upwardsmodifier, forceMode));
                return;
            }

            var queueItem = _explosionForceDictionary[rigidBody];
            var newExplosionForce = queueItem.ExplosionForce + actualExplosionForce;
            _explosionForceDictionary[rigidBody] = new RigidBodyExplosionForceQueueItem(rigidBody, newExplosionForce, position, range, upwardsmodifier, forceMode);
        }

        private struct RigidBodyExplosionForceQueueItem
        {
            public RigidBodyExplosionForceQueueItem(Rigidbody rigidBody, float explosionForce, Vector3 position, float range, float upwardsModifier, ForceMode forceMode)
            {
                RigidBody = rigidBody;
                ExplosionForce = explosionForce;
                Position = position;
                Range = range;
                UpwardsModifier = upwardsModifier;
                ForceMode = forceMode;
            }

            public Rigidbody RigidBody { get; }
            public float ExplosionForce { get; }
            public Vector3 Position { get; }
            public float Range { get; }
            public float UpwardsModifier { get; }
            public ForceMode ForceMode { get; }
        }

        #endregion

        #region Update

        private void FixedUpdate()
        {
            // An empty queue returns early, before the key list is copied.
            if (_explosionForceDictionary.Keys.Count == 0)
            {
                return;
            }

            // The keys are copied with ToList so entries can be removed from the dictionary inside
            // the loop.
            foreach (var rigidBody in _explosionForceDictionary.Keys.ToList())
            {
                // Unity's overloaded == reports a destroyed Rigidbody as null, so its queued force
                // is dropped.
                if (rigidBody == null)
                {
                    _explosionForceDictionary.Remove(rigidBody);
                    continue;
                }

                var queueItem = _explosionForceDictionary[rigidBody];
                // With explosion forces disabled the entry is still removed, so queued forces are
                // discarded rather than held back.
                if (queueItem.RigidBody != null && CoreSettings.EnableExplosionPhysicsForces)
                {
                    queueItem.RigidBody.AddExplosionForce(queueItem.ExplosionForce,
                        queueItem.Position,
                        queueItem.Range, 
                        queueItem.UpwardsModifier,
                        queueItem.ForceMode);
                }

                _explosionForceDictionary.Remove(rigidBody);
            }
        }

        private void Update()
        {
            if (_ignitableDictionary.Keys.Count == 0)
            {
                return;
            }

            // Performance failsafe
            if (Time.deltaTime >= 1 / 10f)
            {
                // Frames taking 0.1 s or longer (under 10 fps) leave the ignition queue untouched;
                // the entries wait for a faster frame.
                return;
            }

            // At most five ignitions per frame; for example, 12 queued ignitables take three fast
            // frames (5, 5, then 2).
            foreach (var ignitable in _ignitableDictionary.Keys.ToList().Take(5))
            {
                // Equals(null) on the interface reference dispatches to Unity's object equality,
                // which reports a destroyed object as null; a plain == on an interface type would
                // not.
                if (ignitable.Equals(null))
                {
                    _ignitableDictionary.Remove(ignitable);
                    continue;
                }

                var queueItem = _ignitableDictionary[ignitable];
                // When ignition forces are disabled the entry is still removed, so the ignition is
                // dropped rather than delayed.
                if (!queueItem.Equals(null) && !queueItem.Ignitable.Equals(null) && CoreSettings.EnableIgnitionForces)
                {
                    queueItem.Ignitable.Ignite(queueItem.IgnitionForce);
                }

                _ignitableDictionary.Remove(ignitable);
            }
        }

        #endregion

        #region Accessors

        public BlueprintManager BlueprintManager => _blueprintmanager;
        /// <summary>
        /// Returns the cached manager, otherwise searches the scene, otherwise creates a GameObject
        /// named "_FireworksManager"; AddComponent runs Awake at once and pulls in the required
        /// BlueprintManager.
        /// </summary>
        public static FireworksManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                _instance = FindObjectOfType<FireworksManager>();

                if (_instance == null)
                {
                    _instance = new GameObject("_FireworksManager").AddComponent<FireworksManager>();
                }

                return _instance;
            }
        }

        #endregion
    }
}
