using UnityEngine.InputSystem;

namespace FireworksMania.Input
{
    /// <summary>
    /// Builds the input actions in code as a Player map and a UI map. This class only creates the
    /// actions and adds no bindings.
    /// </summary>
    public class DefaultControls
    {
        private readonly InputActionMap _player = new InputActionMap("Player");
        private readonly InputActionMap _ui = new InputActionMap("UI");

        /// <summary>
        /// New maps start disabled; they only read input once something calls Enable, as
        /// InputManager.SetContext does.
        /// </summary>
        public DefaultControls()
        {
            Player = new PlayerActions(_player);
            UI = new UIActions(_ui);
        }

        public PlayerActions Player { get; }
        public UIActions UI { get; }

        /// <summary>
        /// Wraps the Player map. Enable and Disable switch every action in it, overriding any
        /// single action enabled or disabled before.
        /// </summary>
        public class PlayerActions
        {
            private readonly InputActionMap _map;

            public PlayerActions(InputActionMap map)
            {
                _map = map;
                Running = map.AddAction("Running", InputActionType.Button);
                PrimaryAction = map.AddAction("PrimaryAction", InputActionType.Button);
                SecondaryAction = map.AddAction("SecondaryAction", InputActionType.Button);
                ThirdAction = map.AddAction("ThirdAction", InputActionType.Button);
                Interact = map.AddAction("Interact", InputActionType.Button);
                RotateSnap = map.AddAction("RotateSnap", InputActionType.Button);
                Flashlight = map.AddAction("Flashlight", InputActionType.Button);
                Inventory = map.AddAction("Inventory", InputActionType.Button);
                ToolMenu = map.AddAction("ToolMenu", InputActionType.Button);
                // Movement, Look, RotateAxis and Modifier are Value actions, polled with
                // ReadValue. The others are Buttons, read through performed, canceled or
                // triggered.
                Movement = map.AddAction("Movement", InputActionType.Value);
                Look = map.AddAction("Look", InputActionType.Value);
                RotateAxis = map.AddAction("RotateAxis", InputActionType.Value);
                Modifier = map.AddAction("Modifier", InputActionType.Value);
                Jump = map.AddAction("Jump", InputActionType.Button);
            }

            public InputAction Running { get; }
            public InputAction PrimaryAction { get; }
            public InputAction SecondaryAction { get; }
            public InputAction ThirdAction { get; }
            public InputAction Interact { get; }
            public InputAction RotateSnap { get; }
            public InputAction Flashlight { get; }
            public InputAction Inventory { get; }
            public InputAction ToolMenu { get; }
            public InputAction Movement { get; }
            public InputAction Look { get; }
            public InputAction RotateAxis { get; }
            public InputAction Modifier { get; }
            public InputAction Jump { get; }

            public void Enable()
            {
                _map.Enable();
            }

            public void Disable()
            {
                _map.Disable();
            }
        }

        /// <summary>
        /// Kept as a separate map from Player so contexts can switch gameplay and UI input
        /// independently.
        /// </summary>
        public class UIActions
        {
            private readonly InputActionMap _map;

            public UIActions(InputActionMap map)
            {
                _map = map;
                HideHUD = map.AddAction("HideHUD", InputActionType.Button);
                Console = map.AddAction("Console", InputActionType.Button);
                Back = map.AddAction("Back", InputActionType.Button);
            }

            public InputAction HideHUD { get; }
            public InputAction Console { get; }
            public InputAction Back { get; }

            public void Enable()
            {
                _map.Enable();
            }

            public void Disable()
            {
                _map.Disable();
            }
        }
    }
}
