/*
 * Shows a placeholder copy of an entity prefab, held by the laser pointer, and spawns real copies
 * at its pose on input. Show builds the placeholder: it instantiates the prefab, moves it onto a
 * collision-ignore layer, swaps all its materials for the effect material and hands it to the
 * laser pointer. In Update the primary action spawns a copy that keeps the placeholder's velocity
 * and falls under physics, and the secondary action spawns a kinematic copy that stays frozen in
 * place. Both actions play a sound and a scale punch on the placeholder. Disable destroys the
 * placeholder and hides the tooltips.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using FireworksMania.UI;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.Interactions.Tools {
    public class SpawnTool : BaseTool {
        [Header("General")]
        [SerializeField]
        private Camera _camera;

        [SerializeField]
        private Material _spawnPlaceholderEffectMaterial;

        [Header("Sounds")]
        [SerializeField]
        [SoundGroup]
        private string _defaultSpawnSound;

        [SerializeField]
        [SoundGroup]
        private string _freezeSpawnSound;

        [Header("Tooltips")]
        public TooltipMetadata SpawnNormalToolTip;
        public TooltipMetadata SpawnFrozenToolTip;

        private Vector3 _spawnScaleEffectStrength = new Vector3(0.1f, 0.1f, 0.1f);
        private float _spawnScaleEffectDuration = 0.2f;

        private int _ignoreCollisionLayer;
        private BaseEntityDefinition _itemToSpawn;
        private GameObject _itemToSpawnPlaceholder;

        private LaserPointer _laserPointer;
        
        /// <summary>
        /// Each missing reference logs an error and returns, so the later checks and the
        /// LaserPointer lookup are then skipped.
        /// </summary>
        private void Awake() {
            if (_camera == null) {
                Debug.LogError("PhysicsTool missing Camera", this);
                return;
            }
            
            if (_spawnPlaceholderEffectMaterial == null) {
                Debug.LogError("Missing _spawnPlaceholderEffectMaterial", this);
                return;
            }

            _laserPointer = GetComponent<LaserPointer>();
            if (_laserPointer == null) {
                Debug.LogError("Missing 'LaserPointer'", this);
                return;
            }

            // NameToLayer returns -1 when no layer with that name is defined.
            _ignoreCollisionLayer = LayerMask.NameToLayer("ObjectSpawnCollisionIgnore");
            if (_ignoreCollisionLayer == -1) {
                Debug.LogError("ObjectSpawnCollisionIgnore layer missing", this);
            }
        }

        public void Show(BaseEntityDefinition item) {
            // Any earlier placeholder is destroyed first, so only one exists at a time.
            ClearItemToSpawnPlaceHolder();

            _itemToSpawn = item;
            // The placeholder starts 2 units ahead of the tool and takes the camera's rotation.
            _itemToSpawnPlaceholder = Instantiate(_itemToSpawn.PrefabGameObject, transform.position + transform.forward * 2f, _camera.transform.rotation);
            _itemToSpawnPlaceholder.name = _itemToSpawnPlaceholder.name + " - SpawnPlaceholder";
            // Each scale axis grows by 2 percent, so a unit scale becomes 1.02.
            _itemToSpawnPlaceholder.transform.localScale = _itemToSpawnPlaceholder.transform.localScale * 1.02f;

            SetupCollisionLayerOnTransformRecursively(_itemToSpawnPlaceholder.transform);
            SetupSpawnMaterialOnItemPlaceholder();
            
            // The laser pointer takes the placeholder here; ClearItemToSpawnPlaceHolder drops it
            // again before destroying it.
            _laserPointer.Grab(_itemToSpawnPlaceholder);
            Enable();

            Doozy.Engine.GameEventMessage.SendEvent(PlayerUIManager.EventIds.HideInventory);

            SpawnNormalToolTip.Show();
            SpawnFrozenToolTip.Show();
        }

        /// <summary>
        /// Sets the layer on the given transform and on every descendant: a child with children
        /// recurses and sets its own layer there, while a leaf child is set directly.
        /// </summary>
        private void SetupCollisionLayerOnTransformRecursively(Transform targetTransform) {
            targetTransform.gameObject.layer = _ignoreCollisionLayer;
            foreach (Transform child in targetTransform) {
                if (child.childCount > 0) {
                    SetupCollisionLayerOnTransformRecursively(child);
                }
                else {
                    child.gameObject.layer = _ignoreCollisionLayer;
                }
            }
        }

        private void SetupSpawnMaterialOnItemPlaceholder() {
            var renderers = _itemToSpawnPlaceholder.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers) {
                // Renderer.materials hands back a copy of the array, so the edited array has to be
                // assigned back to the renderer to take effect.
                var materials = renderer.materials;
                for (var i = 0; i < materials.Length; i++) {
                    materials[i] = _spawnPlaceholderEffectMaterial;
                }

                renderer.materials = materials;
            }
        }

        private void Update() {
            // The two checks are not exclusive, so if both actions fire on the same frame, two
            // copies are spawned.
            if (InputManager.Instance.PrimaryActionTriggered) {
                var spawnedGameObject =
                    FireworksManager.Instance.Spawn(_itemToSpawn.PrefabGameObject, _itemToSpawnPlaceholder.transform.position,
                        _itemToSpawnPlaceholder.transform.rotation, true);
                var spawnedGameObjectRigidBody = spawnedGameObject.GetComponent<Rigidbody>();
                // The placeholder's rigidbody velocity is copied so the new object carries on its
                // motion, and turning kinematic off lets physics move it.
                spawnedGameObjectRigidBody.velocity = _itemToSpawnPlaceholder.GetComponent<Rigidbody>().velocity;
                spawnedGameObjectRigidBody.isKinematic = false;

                DoScaleEffect(_itemToSpawnPlaceholder.transform);
                Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_defaultSpawnSound, _itemToSpawnPlaceholder.transform.position, false));
            }

            if (InputManager.Instance.SecondaryActionTriggered) {
                // The frozen copy is made kinematic, so physics leaves it where it was placed.
                FireworksManager.Instance.Spawn(_itemToSpawn.PrefabGameObject, _itemToSpawnPlaceholder.transform.position,
                    _itemToSpawnPlaceholder.transform.rotation, true)
                    .GetComponent<Rigidbody>().isKinematic = true;

                DoScaleEffect(_itemToSpawnPlaceholder.transform);
                Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_freezeSpawnSound, _itemToSpawnPlaceholder.transform.position, false));
            }
        }

        private void DoScaleEffect(Transform transform) {
            // Completing any running tween first stops overlapping punches from leaving the
            // placeholder stuck at a mid-tween scale.
            transform.DOKill(true);
            // Punches 0.1 per axis over 0.2 seconds, with 10 vibrations and an elasticity of 0.5.
            transform.DOPunchScale(_spawnScaleEffectStrength, _spawnScaleEffectDuration, 10, 0.5f);
        }

        public override void Enable() {
            base.Enable();
        }

        public override void Disable() {
            ClearItemToSpawnPlaceHolder();
            SpawnNormalToolTip.Hide();
            SpawnFrozenToolTip.Hide();
            base.Disable();
        }

        private void ClearItemToSpawnPlaceHolder() {
            // _itemToSpawn is cleared only together with an existing placeholder.
            if (_itemToSpawnPlaceholder != null) {
                _laserPointer.Drop();
                Destroy(_itemToSpawnPlaceholder);
                _itemToSpawn = null;
                _itemToSpawnPlaceholder = null;
            }
        }
    }
}
