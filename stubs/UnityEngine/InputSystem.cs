// Stand-in for Unity's Input System: actions and maps fed by a keyboard stand-in whose queued events apply at the start of a frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Actions register with a static keyboard that queues Press, Release and Set values. At each
    /// frame start, it first replays held state to newly enabled non-button actions, then applies
    /// every queued value to each action whose map-qualified path matches case-insensitively. Each
    /// action moves between waiting and in progress and raises started, performed and canceled.
    /// </summary>
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        private object _value;
        private bool _inProgress;
        private int _performedFrame = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name ?? "";
            this.type = type;
            // Every action is matched to input by its map-qualified name rather than by bindings,
            // which Unity actions need before they react to any control.
            Keyboard.Register(this);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public bool triggered => enabled && _performedFrame == Time.frameCount;
        public InputActionPhase phase => !enabled ? InputActionPhase.Disabled : _inProgress ? InputActionPhase.Performed : InputActionPhase.Waiting;
        internal string path => actionMap != null ? actionMap.name + "/" + name : name;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            if (type != InputActionType.Button) Keyboard.CheckInitialState(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (_inProgress)
            {
                _inProgress = false;
                _value = null;
                canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled, null));
            }
            _value = null;
            enabled = false;
        }

        public T ReadValue<T>() where T : struct => enabled ? Convert<T>(_value) : default;

        internal void Apply(object value)
        {
            if (!enabled) return;
            _value = value;
            if (IsDefault(value))
            {
                if (!_inProgress) return;
                _inProgress = false;
                canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled, value));
                return;
            }
            if (!_inProgress)
            {
                _inProgress = true;
                started?.Invoke(new CallbackContext(this, InputActionPhase.Started, value));
            }
            _performedFrame = Time.frameCount;
            performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed, value));
        }

        internal static bool IsDefault(object value) => value == null || value is float f && f == 0f || value is Vector2 v && v.x == 0f && v.y == 0f;
        internal static T Convert<T>(object value) where T : struct => value is T t ? t : value is float f && typeof(T) == typeof(bool) ? (T)(object)(f != 0f) : default;

        public struct CallbackContext
        {
            private readonly object _value;
            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                _value = value;
            }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public T ReadValue<T>() where T : struct => Convert<T>(_value);
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name ?? ""; }
        public string name { get; }
        public IReadOnlyList<InputAction> actions => _actions;
        public bool enabled => _actions.Exists(a => a.enabled);

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value)
        {
            var action = new InputAction(name, type) { actionMap = this };
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(a => a.Enable());
        public void Disable() => _actions.ForEach(a => a.Disable());
    }

    public static class Keyboard
    {
        private static readonly List<InputAction> _actions = new List<InputAction>();
        private static readonly Queue<(string Path, object Value)> _queue = new Queue<(string, object)>();
        private static readonly Dictionary<string, object> _state = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<InputAction> _initialChecks = new List<InputAction>();

        static Keyboard()
        {
            Engine.Resetting += () =>
            {
                _actions.Clear();
                _queue.Clear();
                _state.Clear();
                _initialChecks.Clear();
            };
            Engine.FrameStarting += ApplyQueued;
        }

        public static void Press(string path) => Set(path, 1f);
        public static void Release(string path) => Set(path, 0f);
        public static void Set(string path, object value) => _queue.Enqueue((path, value));

        internal static void Register(InputAction action) => _actions.Add(action);
        internal static void CheckInitialState(InputAction action) => _initialChecks.Add(action);

        private static void ApplyQueued()
        {
            foreach (var action in _initialChecks.ToArray())
            {
                if (action.enabled && _state.TryGetValue(action.path, out var held) && !InputAction.IsDefault(held)) action.Apply(held);
            }
            _initialChecks.Clear();
            while (_queue.Count > 0)
            {
                var (path, value) = _queue.Dequeue();
                _state[path] = value;
                foreach (var action in _actions.ToArray())
                {
                    if (string.Equals(action.path, path, StringComparison.OrdinalIgnoreCase)) action.Apply(value);
                }
            }
        }
    }
}
