/*
 * Singleton that owns the DefaultControls actions and turns their callbacks and per-frame reads
 * into public properties and events. SetContext switches which action maps or single actions are
 * active. Start attaches the action handlers and reads look sensitivity and invert-Y from
 * GlobalSettings. It also follows later changes to those settings and UI-mode messages, then
 * enters GamePlay. "Pressed" flags follow performed and canceled callbacks and stay true while the
 * control is held. "Triggered" flags are resampled every Update. "Canceled" flags are set by
 * callbacks and cleared in LateUpdate. OnDestroy removes the settings and message listeners and
 * disables both maps.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace FireworksMania.Input
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Created in Awake and used by every other method, so Start, Update and SetContext depend
        /// on Awake having run first.
        /// </summary>
        private DefaultControls _defaultControls;
        private static InputManager _instance;
        private InputContext _currentInputContext;

        /// <summary>
        /// This is null until the first Awake; later instances do not replace it.
        /// </summary>
        public static InputManager Instance => _instance;
        public InputContext CurrentContext => _currentInputContext;
        public bool IsRunning { get; private set; }
        /// <summary>
        /// The starting value lasts only until the first Update overwrites it.
        /// </summary>
        public Vector2 LookDelta { get; private set; } = new Vector2(0.5f, 0.5f);
        public Vector2 Movement { get; private set; } = Vector2.zero;
        // Inputs like controller stick H- and VAxis(1)
        // used for camera control
        public Vector2 RotateAxisDelta { get; private set; } = Vector2.zero;
        public bool Jump { get; private set; }

        public bool InteractActionPressed { get; private set; }
        public bool InteractActionTriggered { get; private set; }
        public bool InteractActionCanceled { get; private set; }

        public bool PrimaryActionPressed { get; private set; }
        public bool PrimaryActionTriggered { get; private set; }
        public bool PrimaryActionCanceled { get; private set; }

        public bool SecondaryActionPressed { get; private set; }
        public bool SecondaryActionTriggered { get; private set; }
        public bool SecondaryActionCanceled { get; private set; }

        public bool ThirdActionPressed { get; private set; }
        public bool ThirdActionTriggered { get; private set; }

        public bool RotateActionPressed { get; private set; }

        public bool RotateSnapTriggered { get; private set; }
        public bool RotateSnapPressed { get; private set; }
        public bool RotateSnapCanceled { get; private set; }

        public float Modifier { get; private set; }
        public bool UIBackButtonTriggered { get; private set; }

        /// <summary>
        /// Copied from GlobalSettings in Start and kept in step through the change event; it scales
        /// raw look input in Update.
        /// </summary>
        public float LookDeltaSensitivity { get; private set; }
        /// <summary>
        /// This is -1 when invert-Y is enabled and 1 otherwise, so consumers can simply multiply
        /// the vertical look by it.
        /// </summary>
        public int MouseInvertYModifier { get; private set; }

        [HideInInspector]
        public UnityEvent OnHideUITriggered;

        [HideInInspector]
        public System.Action OnInventoryButtonTriggered;

        [HideInInspector]
        public System.Action<bool> OnToolMenuButtonTriggered;

        [HideInInspector]
        public UnityEvent OnFlashlightToggled;

        [HideInInspector]
        public System.Action OnConsoleToggled;

        [HideInInspector]
        public System.Action<InputContext> OnInputContextChanged;

        private void Awake()
        {
            // The first instance to wake claims the singleton; any later one destroys its game
            // object.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }

            _defaultControls = new DefaultControls();
        }

        void Start()
        {
            // These lambda handlers are never unsubscribed; OnDestroy disables the maps instead so
            // the handlers stop firing.
            _defaultControls.Player.Running.performed += ctx => { IsRunning = true; };
            _defaultControls.Player.Running.canceled += ctx => { IsRunning = false; };
            _defaultControls.Player.PrimaryAction.performed += ctx => { PrimaryActionPressed = true; };
            // Releasing clears Pressed and raises Canceled, which LateUpdate resets at the end of
            // the frame.
            _defaultControls.Player.PrimaryAction.canceled += ctx =>
            {
                PrimaryActionPressed = false;
                PrimaryActionCanceled = true;
            };

            _defaultControls.Player.Interact.performed += ctx => { InteractActionPressed = true; };
            _defaultControls.Player.Interact.canceled += ctx =>
            {
                InteractActionCanceled = true;
                InteractActionPressed = false;
            };

            _defaultControls.Player.SecondaryAction.performed += ctx => { SecondaryActionPressed = true; };
            _defaultControls.Player.SecondaryAction.canceled += ctx =>
            {
                SecondaryActionCanceled = true;
                SecondaryActionPressed = false;
            };

            // ThirdAction, like Running, has only a held flag and no Canceled flag.
            _defaultControls.Player.ThirdAction.performed += ctx => { ThirdActionPressed = true; };
            _defaultControls.Player.ThirdAction.canceled += ctx => { ThirdActionPressed = false; };

            _defaultControls.Player.RotateSnap.performed += ctx => { RotateSnapPressed = true; };
            _defaultControls.Player.RotateSnap.canceled += ctx =>
            {
                RotateSnapPressed = false;
                RotateSnapCanceled = true;
            };

            _defaultControls.Player.Flashlight.performed += ctx =>
            {
                OnFlashlightToggled?.Invoke();
            };

            _defaultControls.UI.HideHUD.performed += ctx =>
            {
                OnHideUITriggered?.Invoke();
            };

            _defaultControls.UI.Console.performed += ctx =>
            {
                OnConsoleToggled?.Invoke();
            };

            _defaultControls.Player.Inventory.performed += ctx =>
            {
                OnInventoryButtonTriggered?.Invoke();
            };

            // Press invokes the tool menu callback with false and release invokes it with true.
            _defaultControls.Player.ToolMenu.performed += ctx =>
            {
                OnToolMenuButtonTriggered?.Invoke(false);
            };

            _defaultControls.Player.ToolMenu.canceled += ctx =>
            {
                OnToolMenuButtonTriggered?.Invoke(true);
            };

            LookDeltaSensitivity = GlobalSettings.LookSensitivity;
            GlobalSettings.OnLookSensitivityChanged += GlobalSettings_OnLookSensitivityChanged;
            // An enabled invert-Y setting gives -1; a disabled one gives 1.
            MouseInvertYModifier = GlobalSettings.MouseInvertYEnabled ? -1 : 1;
            GlobalSettings.OnMouseInvertYEnabledChanged += GlobalSettings_OnMouseInvertYEnabledChanged;
            Messenger.AddListener<MessengerEventChangeUIMode>(InputManager_ChangeUIMode);

            // GamePlay is entered last, so the maps are enabled only after every handler is
            // attached.
            SetContext(InputContext.GamePlay);
        }

        private void GlobalSettings_OnLookSensitivityChanged(float newSens)
        {
            LookDeltaSensitivity = newSens;
        }

        private void GlobalSettings_OnMouseInvertYEnabledChanged(bool newValue)
        {
            MouseInvertYModifier = newValue ? -1 : 1;
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventChangeUIMode>(InputManager_ChangeUIMode);
            GlobalSettings.OnLookSensitivityChanged -= GlobalSettings_OnLookSensitivityChanged;
            GlobalSettings.OnMouseInvertYEnabledChanged -= GlobalSettings_OnMouseInvertYEnabledChanged;
            _defaultControls.Player.Disable();
            _defaultControls.UI.Disable();
        }

        /// <summary>
        /// Stores the context, enables or disables maps or single actions and sets the cursor lock.
        /// It then raises OnInputContextChanged with the context, even for an unknown value.
        /// </summary>
        public void SetContext(InputContext context)
        {
            _currentInputContext = context;
            switch (_currentInputContext)
            {
                case InputContext.GamePlay:
                    _defaultControls.Player.Enable();
                    _defaultControls.UI.Enable();
                    SetCursorLocked(true);
                    break;
                case InputContext.GameMenu:
                    _defaultControls.Player.Disable();
                    _defaultControls.UI.Disable();
                    SetCursorLocked(false);
                    break;
                // Whole maps are disabled first and then Movement and Inventory are re-enabled; in
                // the reverse order the map-wide Disable would turn those two off again.
                case InputContext.GameInventory:
                    _defaultControls.Player.Disable();
                    _defaultControls.UI.Disable();
                    _defaultControls.Player.Movement.Enable();
                    _defaultControls.Player.Inventory.Enable();
                    SetCursorLocked(false);
                    break;
                // Only Look, Inventory and Flashlight are disabled here, so the other Player
                // actions keep whatever state the previous context left them in.
                case InputContext.GameToolMenu:
                    _defaultControls.Player.Look.Disable();
                    _defaultControls.Player.Inventory.Disable();
                    _defaultControls.Player.Flashlight.Disable();
                    _defaultControls.UI.Disable();
                    SetCursorLocked(false);
                    break;
                // Every Player action is disabled, but in the UI map only HideHUD is; the other UI
                // actions keep their previous state.
                case InputContext.TextInput:
                    _defaultControls.Player.Disable();
                    _defaultControls.UI.HideHUD.Disable();
                    SetCursorLocked(false);
                    break;
                default:
                    Debug.LogError($"Unknown InputContext: '{_currentInputContext}'");
                    break;
            }

            OnInputContextChanged?.Invoke(context);
        }

        /// <summary>
        /// Toggles single actions and the cursor without changing _currentInputContext. Showing the
        /// cursor disables Look and unlocks the cursor; hiding it does the reverse. Movement
        /// follows CanPlayerMove independently.
        /// </summary>
        void InputManager_ChangeUIMode(MessengerEventChangeUIMode arg)
        {
            if (arg.ShowCursor)
            {
                _defaultControls.Player.Look.Disable();
                SetCursorLocked(false);
            }
            else
            {
                _defaultControls.Player.Look.Enable();
                SetCursorLocked(true);
            }

            if (arg.CanPlayerMove)
            {
                _defaultControls.Player.Movement.Enable();
                return;
            }

            _defaultControls.Player.Movement.Disable();
        }

        private void SetCursorLocked(bool isLocked)
        {
            // A locked cursor is hidden; an unlocked one is visible.
            Cursor.lockState = isLocked ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = isLocked ? false : true;
        }

        private void FixedUpdate()
        {
            // Movement is sampled at the physics rate, not per frame.
            Movement = _defaultControls.Player.Movement.ReadValue<Vector2>();
        }

        void Update()
        {
            LookDelta = _defaultControls.Player.Look.ReadValue<Vector2>() * LookDeltaSensitivity;
            RotateAxisDelta = _defaultControls.Player.RotateAxis.ReadValue<Vector2>();

            // triggered is true only in a frame in which the action was performed, so these flags
            // last a single Update.
            Jump = _defaultControls.Player.Jump.triggered;
            InteractActionTriggered = _defaultControls.Player.Interact.triggered;
            PrimaryActionTriggered = _defaultControls.Player.PrimaryAction.triggered;
            SecondaryActionTriggered = _defaultControls.Player.SecondaryAction.triggered;
            ThirdActionTriggered = _defaultControls.Player.ThirdAction.triggered;

            RotateSnapTriggered = _defaultControls.Player.RotateSnap.triggered;

            Modifier = _defaultControls.Player.Modifier.ReadValue<float>();

            UIBackButtonTriggered = _defaultControls.UI.Back.triggered;
        }

        /// <summary>
        /// This runs after every Update of the frame, so the Canceled flags report a release to
        /// Update readers for one frame only.
        /// </summary>
        void LateUpdate()
        {
            RotateSnapCanceled = false;
            PrimaryActionCanceled = false;
            SecondaryActionCanceled = false;
            InteractActionCanceled = false;
        }
    }
}
