/*
 * Keeps one firework of the configured definition at a spawn point. Start spawns the first
 * firework and subscribes to its OnDestroyed event. When that event fires, the handler
 * unsubscribes, shows the spawn effect for two seconds, hides it and spawns the next firework.
 * Each spawn plays a sound and runs a shake-then-scale tween, and the firework is parented under
 * the FireworksManager singleton. _currentlySpawned is the only link to the live firework, and
 * OnDestroy removes the subscription and stops coroutines so no pending respawn runs after the
 * respawner is gone.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using FireworksMania.Assets.FireworksMania.Scripts.Common;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using System.Collections;
using UnityEngine;

namespace FireworksMania.Common
{
    public class FireworkRespawner : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private FireworkEntityDefinition _fireworkToRespawn;
        [SerializeField] private GameObject _spawnEffect;
        [SerializeField] private Transform _spawnLocation;

        [Header("Sound")]
        [SerializeField, SoundGroup] private string _spawnSound;

        private BaseFireworkBehavior _currentlySpawned;

        private void Start()
        {
            if (_fireworkToRespawn == null)
            {
                Debug.LogError("Missing FireworkToRespawn", this);
            }

            if (_spawnLocation == null)
            {
                // With no spawn location assigned, the respawner's own transform is used, so the
                // spawn position, rotation and sound position are always readable.
                _spawnLocation = transform;
            }

            // The effect starts hidden and is only visible during the two-second gap between a
            // firework being destroyed and the next one appearing.
            HideSpawnEffect();
            RespawnFirework();
        }

        private void RespawnFirework()
        {
            // Parenting under FireworksManager.Instance (found or created on demand) puts
            // respawned fireworks among the children that FireworksManager.ClearFireworks
            // destroys.
            var newFirework = Instantiate(_fireworkToRespawn.PrefabGameObject, _spawnLocation.position,
                _spawnLocation.rotation, FireworksManager.Instance.transform);

            _currentlySpawned = newFirework.GetComponent<BaseFireworkBehavior>();
            // Without a BaseFireworkBehavior there is no OnDestroyed event to hook, so the respawn
            // chain stops here and nothing further is spawned.
            if (_currentlySpawned == null)
            {
                Debug.LogError("Respawner tried to respawn something that wasn't a BaseFireworkBehavior - that doesn't work",
                    this);
                return;
            }

            _currentlySpawned.OnDestroyed += OnFireworkDestroyed;
            StartCoroutine(SpawnFireworkAnimated(_currentlySpawned.transform));
        }

        private IEnumerator SpawnFireworkAnimated(Transform fireworksTransform)
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_spawnSound,
                _spawnLocation.position, false));
            // Shakes the scale for 0.3 s (strength 0.5, 5 vibrations, randomness 50, fading out),
            // then tweens to scale 1 over a random 0.1–0.2 s so the firework ends at full size.
            yield return fireworksTransform.DOShakeScale(0.3f, 0.5f, 5, 50, true).WaitForCompletion();
            yield return fireworksTransform.DOScale(1, Random.Range(0.1f, 0.2f)).WaitForCompletion();
        }

        private void OnFireworkDestroyed(BaseFireworkBehavior fireworkObject)
        {
            // Unsubscribing before clearing the reference stops the destroyed firework's event
            // from keeping this handler attached.
            if (_currentlySpawned != null)
            {
                _currentlySpawned.OnDestroyed -= OnFireworkDestroyed;
                _currentlySpawned = null;
            }

            StartCoroutine(RespawnFireworkCoroutine());
        }

        private IEnumerator RespawnFireworkCoroutine()
        {
            ShowSpawnEffect();
            // The effect stays visible for a fixed two seconds before the replacement appears.
            yield return new WaitForSeconds(2);
            HideSpawnEffect();
            RespawnFirework();
        }

        private void HideSpawnEffect()
        {
            if (_spawnEffect != null)
            {
                _spawnEffect.SetActive(false);
            }
        }

        private void ShowSpawnEffect()
        {
            if (_spawnEffect != null)
            {
                _spawnEffect.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            if (_currentlySpawned != null)
            {
                // Detaching the handler stops a firework that outlives the respawner from starting
                // a coroutine on a destroyed component.
                _currentlySpawned.OnDestroyed -= OnFireworkDestroyed;
            }

            StopAllCoroutines();
        }

    }
}
