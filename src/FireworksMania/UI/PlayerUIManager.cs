/*
 * Connects player input, the Quantum Console and Doozy game events to the in-game HUD. Start wires
 * the InputManager callbacks for the HUD toggle, the console toggle and the inventory and tool
 * menu buttons. It also wires the Doozy menu and inventory events to InputManager contexts and to
 * the two tooltips. Messenger events drive the label of the object being looked at and the
 * throwing-force view. Opening the console saves the current input context and closing it restores
 * that context.
 */
using FireworksMania.Common;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using Doozy.Engine;
using Doozy.Engine.UI;
using QFSW.QC;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
    public class PlayerUIManager : MonoBehaviour
    {
        [Header("General")]
        [SerializeField]
        private Canvas[] _hudCanvases;
        [SerializeField]
        private UIView _throwingForceView;

        [Space]
        [Header("Info Views")]
        [SerializeField]
        private UIView _objectInfoView;
        [SerializeField]
        private TextMeshProUGUI _objectInfoLabel;

        [Space]
        [Header("Tooltips")]
        public TooltipMetadata ToolMenuToggleToolTip;
        public TooltipMetadata InventoryToggleToolTip;
        /// <summary>
        /// Starts true, so the first hide-UI toggle disables every HUD canvas.
        /// </summary>
        private bool _isHudShown = true;
        /// <summary>
        /// Saved when the console opens and restored when it closes; it stays GamePlay until the
        /// console first opens.
        /// </summary>
        private InputContext _inputContextPriorToConsoleShown = InputContext.GamePlay;

        private void Awake()
        {
            if (_objectInfoLabel == null)
            {
                Debug.LogError("InteractableInfoLabel cannot be null", this);
            }

            _objectInfoView.Hide(true);
        }

        private void Start()
        {
            // Deactivated before OnDeactivate is subscribed, so this call does not reset the input
            // context.
            QuantumConsole.Instance.Deactivate();
            Messenger.AddListener<MessengerEventPlayerLookAtObject>(UpdateObjectInfoView);
            Messenger.AddListener<MessengerEventPickedUpObjectThrowingForceChanged>(PlayerUIManager_PickUpToolThrowingForceChanged);

            #region EventMessages
            Message.AddListener<GameEventMessage>(EventIds.HideIngameMenu, _ =>
            {
                InputManager.Instance.SetContext(InputContext.GamePlay);
            });
            Message.AddListener<GameEventMessage>(EventIds.ShowIngameMenu, _ =>
            {
                InputManager.Instance.SetContext(InputContext.GameMenu);
            });
            // Closing the inventory returns to GamePlay and shows both tooltips again, and opening
            // it hides them.
            Message.AddListener<GameEventMessage>(EventIds.HideInventory, _ =>
            {
                InputManager.Instance.SetContext(InputContext.GamePlay);
                ToolMenuToggleToolTip.Show();
                InventoryToggleToolTip.Show();
            });
            Message.AddListener<GameEventMessage>(EventIds.ShowInventory, _ =>
            {
                InputManager.Instance.SetContext(InputContext.GameInventory);
                ToolMenuToggleToolTip.Hide();
                InventoryToggleToolTip.Hide();
            });
            #endregion

            InputManager.Instance.OnHideUITriggered.AddListener(() =>
            {
                if (_hudCanvases != null)
                {
                    // One flag is flipped and copied to every canvas, so all HUD canvases end each
                    // toggle in the same state.
                    _isHudShown = !_isHudShown;

                    for (int i = 0; i < _hudCanvases.Length; i++)
                    {
                        _hudCanvases[i].enabled = _isHudShown;
                    }
                }
            });

            QuantumConsole.Instance.OnActivate += QuantumConsole_OnActivate;
            QuantumConsole.Instance.OnDeactivate += QuantumConsole_OnDeactivate;

            // Only opens or closes the console; the OnActivate and OnDeactivate handlers below do
            // the input-context swap, so that change happens in one place.
            InputManager.Instance.OnConsoleToggled += () =>
            {
                if (QuantumConsole.Instance.IsActive)
                {
                    QuantumConsole.Instance.Deactivate();
                }
                else
                {
                    QuantumConsole.Instance.Activate(true);
                }
            };

            InputManager.Instance.OnInventoryButtonTriggered += () =>
            {
                // The choice is based on the current input context instead of a separate flag. The
                // context itself is then set by the HideInventory and ShowInventory listeners
                // above.
                if (InputManager.Instance.CurrentContext == InputContext.GameInventory)
                {
                    GameEventMessage.SendEvent(EventIds.HideInventory);
                }
                else
                {
                    GameEventMessage.SendEvent(EventIds.ShowInventory);
                }
            };

            InputManager.Instance.OnToolMenuButtonTriggered += ToggleToolsMenu;

            ToolMenuToggleToolTip.Show();
            InventoryToggleToolTip.Show();
        }

        private void QuantumConsole_OnDeactivate()
        {
            InputManager.Instance.SetContext(_inputContextPriorToConsoleShown);
        }

        /// <summary>
        /// Must save before switching to TextInput; in the other order the saved value would be
        /// TextInput, and closing the console would restore TextInput.
        /// </summary>
        private void QuantumConsole_OnActivate()
        {
            _inputContextPriorToConsoleShown = InputManager.Instance.CurrentContext;
            InputManager.Instance.SetContext(InputContext.TextInput);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(UpdateObjectInfoView);
            Messenger.RemoveListener<MessengerEventPickedUpObjectThrowingForceChanged>(PlayerUIManager_PickUpToolThrowingForceChanged);

            // The console instance is checked in case it is already gone during teardown.
            if (QuantumConsole.Instance != null)
            {
                QuantumConsole.Instance.OnActivate -= QuantumConsole_OnActivate;
                QuantumConsole.Instance.OnDeactivate -= QuantumConsole_OnDeactivate;
            }
        }

        private void PlayerUIManager_PickUpToolThrowingForceChanged(MessengerEventPickedUpObjectThrowingForceChanged arg)
        {
            // Any force above zero shows the view, and zero or below hides it: 0.4 shows it and 0
            // hides it.
            if (arg.RelativeThrowingForce > 0f)
            {
                _throwingForceView.Show(false);
            }
            else
            {
                _throwingForceView.Hide(false);
            }
        }

        /// <summary>
        /// canceled true hides the tool menu and false shows it.
        /// </summary>
        private void ToggleToolsMenu(bool canceled)
        {
            if (canceled)
            {
                HideToolsMenu();
            }
            else
            {
                ShowToolsMenu();
            }
        }

        private void ShowToolsMenu()
        {
            InputManager.Instance.SetContext(InputContext.GameToolMenu);
            GameEventMessage.SendEvent(EventIds.ShowToolMenu);
            ToolMenuToggleToolTip.Hide();
            InventoryToggleToolTip.Hide();
        }

        private void HideToolsMenu()
        {
            InputManager.Instance.SetContext(InputContext.GamePlay);
            GameEventMessage.SendEvent(EventIds.HideToolMenu);
            ToolMenuToggleToolTip.Show();
            InventoryToggleToolTip.Show();
        }

        private void UpdateObjectInfoView(MessengerEventPlayerLookAtObject eventArgs)
        {
            // Null means nothing is being looked at, so the label is cleared and the view is
            // hidden.
            if (eventArgs.GameObject == null)
            {
                _objectInfoLabel.text = string.Empty;
                _objectInfoView.Hide(false);
                return;
            }

            // Only objects with an IHaveObjectInfo component on the same GameObject get a label.
            // Any other object hides the view but leaves the previous label text in place.
            var objectInfo = eventArgs.GameObject.GetComponent<IHaveObjectInfo>();
            if (objectInfo != null)
            {
                _objectInfoLabel.text = objectInfo.Name;
                _objectInfoView.Show(false);
            }
            else
            {
                _objectInfoView.Hide(false);
            }
        }

        /// <summary>
        /// Doozy event names used both for listening and for sending. The two menu IDs end in Id
        /// and the others do not, so the strings must match exactly.
        /// </summary>
        public static class EventIds
        {
            public static readonly string ShowIngameMenu = "ShowIngameMenuId";
            public static readonly string HideIngameMenu = "HideIngameMenuId";
            public static readonly string ShowInventory = "ShowInventory";
            public static readonly string HideInventory = "HideInventory";
            public static readonly string ShowToolMenu = "ShowToolMenu";
            public static readonly string HideToolMenu = "HideToolMenu";
        }
    }
}
