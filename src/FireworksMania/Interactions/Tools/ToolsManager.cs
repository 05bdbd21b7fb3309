/*
 * Decides which tool is active in response to messenger events. Menu selections map to slots in
 * _toolItems, and the use and pickup tools are enabled alongside them. Spawn activation disables
 * every slot tool and shows the spawn tool, and grabs and drops by the physics tool switch the use
 * and pickup tools off and on again. After the pickup tool drops or throws an object, the last
 * selected slot comes back unless spawning is active. The flashlight toggle is also routed here,
 * and the flashlight component is enabled only in the gameplay input context.
 */
using System;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using UnityEngine;

namespace FireworksMania.Interactions.Tools {
    
    public class ToolsManager : MonoBehaviour {
        [Header("Special Tools")]
        [SerializeField]
        private UseTool _useTool;

        [SerializeField]
        private PickUpTool _pickUpTool;

        [SerializeField]
        private SpawnTool _spawnerTool;

        [SerializeField]
        private FlashlightTool _flashlightTool;

        [Space]
        [SerializeField]
        private BaseTool[] _toolItems;

        /// <summary>
        /// The slot to disable when another is chosen and to restore after a pickup drop; Start
        /// sets it to 2 right away.
        /// </summary>
        private int _previousSelectedToolIndex = 1;
        private BaseTool _currentSelectedTool;

        private void Start() {
            // Selecting the fuse connection tool records slot 2 as the slot to return to;
            // DisableAllToolItems at the end of Start then switches every slot off again.
            ToolsManager_ToolMenuItemSelected(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType
                .FuseConnectionTool));
            Messenger.AddListener<MessengerEventToolMenuItemSelected>(ToolsManager_ToolMenuItemSelected);
            Messenger.AddListener<MessengerEventSpawnToolActivate>(ToolsManager_SpawnToolActivated);
            Messenger.AddListener<MessengerEventPhysicsToolDroppedGameObject>(ToolsManager_PhysicsToolDroppedGameObject);
            Messenger.AddListener<MessengerEventPhysicsToolGrabbedGameObject>(ToolsManager_PhysicsToolGrabbedGameObject);
            Messenger.AddListener<MessengerEventPickUpToolDroppedObject>(ToolsManager_PickUpToolDroppedObject);
            InputManager.Instance.OnFlashlightToggled.AddListener(() => ToggleFlashlight());
            InputManager.Instance.OnInputContextChanged += (InputContext ctx) => OnInputContextChanged(ctx);

            DisableAllToolItems();
        }

        private void OnInputContextChanged(InputContext context) {
            if (context == InputContext.GamePlay) {
                _flashlightTool.enabled = true;
            }
            else {
                _flashlightTool.enabled = false;
            }
        }

        private void ToggleFlashlight() {
            _flashlightTool.Toggle();
        }

        private void ToolsManager_SpawnToolActivated(MessengerEventSpawnToolActivate eventArgs) {
            DisableAllToolItems();
            // DisableAllToolItems also disables the spawn tool, so Show has to come after it.
            _spawnerTool.Show(eventArgs.Item);
            _useTool.Disable();
            _pickUpTool.Disable();
            Messenger.Broadcast(new MessengerEventToolItemChanged(_spawnerTool));
        }

        private void DisablePreviouslySelectedTool() {
            _toolItems[_previousSelectedToolIndex].Disable();
        }

        private void ToolsManager_PickUpToolDroppedObject(MessengerEventPickUpToolDroppedObject args) {
            // While spawning, a pickup drop must not bring a slot tool back.
            if (_spawnerTool.isActiveAndEnabled) {
                return;
            }

            SwitchToPreviouslySelectedTool();
        }

        private void SwitchToPreviouslySelectedTool() {
            SelectToolItemByIndex(_previousSelectedToolIndex);
        }

        private void ToolsManager_PhysicsToolGrabbedGameObject(MessengerEventPhysicsToolGrabbedGameObject arg) {
            _useTool.Disable();
            _pickUpTool.Disable();
        }

        private void ToolsManager_PhysicsToolDroppedGameObject(MessengerEventPhysicsToolDroppedGameObject arg) {
            _useTool.Enable();
            _pickUpTool.Enable();
        }

        private void ToolsManager_ToolMenuItemSelected(MessengerEventToolMenuItemSelected args) {
            // Any menu choice, including None, leaves spawn mode.
            if (_spawnerTool.isActiveAndEnabled) {
                _spawnerTool.Disable();
            }

            _useTool.Enable();
            _pickUpTool.Enable();

            switch (args.Type) {
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.PhysicsTool:
                    SelectToolItemByIndex(0);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.IgniteTool:
                    SelectToolItemByIndex(1);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool:
                    SelectToolItemByIndex(2);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.EraserTool:
                    SelectToolItemByIndex(3);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.DayNightTimeTool:
                    SelectToolItemByIndex(4);
                    break;
                // The pickup tool broadcasts None when it picks something up; the use and pickup
                // tools stay enabled because they were enabled just above.
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.None:
                default:
                    DisableAllToolItems();
                    break;
            }
        }

        private void SelectToolItemByIndex(int itemSlotIndex) {
            // An out-of-range slot is ignored, for example index 4 when only four tools are
            // configured.
            if (_toolItems.Length > itemSlotIndex) {
                // The previous slot is disabled first, so choosing the same slot again disables it
                // and then enables it.
                DisablePreviouslySelectedTool();

                _currentSelectedTool = _toolItems[itemSlotIndex];
                _currentSelectedTool.Enable();
                _previousSelectedToolIndex = itemSlotIndex;

                _useTool.Enable();
                _pickUpTool.Enable();
                
                Messenger.Broadcast(new MessengerEventToolItemChanged(_currentSelectedTool));
            }
        }

        private void DisableAllToolItems() {
            // _previousSelectedToolIndex is left unchanged, so SwitchToPreviouslySelectedTool can
            // bring the last slot back.
            foreach (var baseItem in _toolItems) {
                baseItem.Disable();
            }

            _spawnerTool.Disable();
        }
    }
}
