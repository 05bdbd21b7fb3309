/*
 * Runs a fire effect that harms whatever stays inside this object's trigger volume. Trigger enter
 * and exit keep three maps of the ignitable, destructible and flammable components present, each
 * keyed by collider instance id. Every frame, Update walks each map, drops entries whose component
 * has been destroyed, and applies ignition, damage or fire force scaled by frame time. IgniteFire
 * turns the particle effect and ambient sound on. ExtinguishFire stops emission and returns a
 * coroutine that waits for the last particles to die before silencing the sound and, if asked,
 * destroying the object.
 */
using DarkTonic.MasterAudio;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania.Props
{
    public class FireBehavior : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _effect;

        private AmbientSound _sound;

        /// <summary>
        /// Keys are collider instance ids, so repeated enter events for the same collider are
        /// counted once. An object touching with two colliders gets two entries pointing at the
        /// same component, so it is affected twice per frame.
        /// </summary>
        private IDictionary<int, IIgnitable> _ignitableEnteredDictionary = new Dictionary<int, IIgnitable>();
        private IDictionary<int, IDestructible> _destructibleEnteredDictionary = new Dictionary<int, IDestructible>();
        private IDictionary<int, IFlammable> _flammableEnteredDictionary = new Dictionary<int, IFlammable>();

        private void Awake()
        {
            if (_effect == null)
            {
                Debug.LogError("Missing effect", this);
            }

            _sound = GetComponent<AmbientSound>();
            if (_sound == null)
            {
                Debug.LogError("Missing ambientsound", this);
            }
        }

        public void IgniteFire()
        {
            StartAmbientSound();
            _effect.gameObject.SetActive(true);
            _effect.Play();
        }

        /// <summary>
        /// Stops emission only, so particles already spawned keep playing. The caller can yield on
        /// the returned coroutine to wait until the effect has died out and the sound has stopped.
        /// </summary>
        public Coroutine ExtinguishFire(bool destroyObjectAfter)
        {
            _effect.Stop();
            return StartCoroutine(ExtinguishFireInternal(destroyObjectAfter));
        }

        /// <summary>
        /// Each interface is looked up separately, so one collider can be registered in one, two or
        /// all three maps.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            var ignitableComponent = other.GetComponent<IIgnitable>();
            if (ignitableComponent != null && !_ignitableEnteredDictionary.ContainsKey(other.GetInstanceID()))
            {
                _ignitableEnteredDictionary.Add(other.GetInstanceID(), ignitableComponent);
            }

            var destructibleComponent = other.GetComponent<IDestructible>();
            if (destructibleComponent != null && !_destructibleEnteredDictionary.ContainsKey(other.GetInstanceID()))
            {
                _destructibleEnteredDictionary.Add(other.GetInstanceID(), destructibleComponent);
            }

            var flammableComponent = other.GetComponent<IFlammable>();
            if (flammableComponent != null && !_flammableEnteredDictionary.ContainsKey(other.GetInstanceID()))
            {
                _flammableEnteredDictionary.Add(other.GetInstanceID(), flammableComponent);
            }
        }

        /// <summary>
        /// Entries whose component is destroyed while still inside are pruned in Update instead of
        /// here.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (_ignitableEnteredDictionary.ContainsKey(other.GetInstanceID()))
            {
                _ignitableEnteredDictionary.Remove(other.GetInstanceID());
            }

            if (_destructibleEnteredDictionary.ContainsKey(other.GetInstanceID()))
            {
                _destructibleEnteredDictionary.Remove(other.GetInstanceID());
            }

            if (_flammableEnteredDictionary.ContainsKey(other.GetInstanceID()))
            {
                _flammableEnteredDictionary.Remove(other.GetInstanceID());
            }
        }

        void Update()
        {
            // Keys are copied with ToList so that entries can be removed inside the loop; removing
            // from the live key collection during enumeration would throw.
            foreach (var key in _ignitableEnteredDictionary.Keys.ToList())
            {
                // For a Unity object, Equals(null) uses UnityEngine.Object's overridden equality,
                // so it is true for a destroyed component even though the stored reference is not
                // null.
                if (_ignitableEnteredDictionary[key].Equals(null))
                {
                    _ignitableEnteredDictionary.Remove(key);
                    continue;
                }

                // Rates are per second, scaled by frame time. At 60 fps, deltaTime is about
                // 0.0167, giving about 0.83 ignition per frame (50 per second); damage and fire
                // force at 100 per second give about 1.67 per frame.
                _ignitableEnteredDictionary[key].Ignite(50 * Time.deltaTime);
            }

            foreach (var key in _destructibleEnteredDictionary.Keys.ToList())
            {
                if (_destructibleEnteredDictionary[key].Equals(null))
                {
                    _destructibleEnteredDictionary.Remove(key);
                    continue;
                }

                _destructibleEnteredDictionary[key].ApplyDamage(100 * Time.deltaTime);
            }

            foreach (var key in _flammableEnteredDictionary.Keys.ToList())
            {
                if (_flammableEnteredDictionary[key].Equals(null))
                {
                    _flammableEnteredDictionary.Remove(key);
                    continue;
                }

                _flammableEnteredDictionary[key].ApplyFireForce(100 * Time.deltaTime);
            }
        }

        private IEnumerator ExtinguishFireInternal(bool destroyObjectAfter)
        {
            // IsAlive stays true while the system is emitting or has any live particle, so this
            // waits out the fade after Stop, and keeps waiting if IgniteFire is called again
            // meanwhile.
            yield return new WaitWhile(() => _effect.IsAlive());

            StopAmbientSound();

            if (destroyObjectAfter)
            {
                Destroy(gameObject);
            }
        }

        private void StartAmbientSound()
        {
            _sound.enabled = true;
        }

        private void StopAmbientSound()
        {
            _sound.enabled = false;
        }
    }
}
