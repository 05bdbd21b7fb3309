/*
 * Drives a torch tool while the player aims at things. Looking at an object whose IIgnitable is
 * enabled highlights it, points the torch at it and shows the ignite tooltip; looking elsewhere
 * points the torch at an optional fallback target. Look-at events are received only between Enable
 * and Disable, and Update keeps the torch on exactly while the primary action is held.
 */
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class IgniteTool : BaseTool
    {
        [SerializeField]
        private TorchTool _activeTorchTool;

        [SerializeField]
        private ObjectHighlighter _objectHighlighter;

        [Header("Tooltips")]
        public TooltipMetadata IgniteToolTip;

        /// <summary>
        /// Set through SetFallbackTarget and cleared on Disable.
        /// </summary>
        private Transform _fallBackTarget;

        private void Awake()
        {
            if (_activeTorchTool == null)
            {
                Debug.LogError("Missing a 'TorchTool'", this);
            }

            if (_objectHighlighter == null)
            {
                Debug.LogError("Missing 'ObjectHighlighter'", this);
            }
        }

        public override void Enable()
        {
            Messenger.AddListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
            base.Enable();
        }

        public override void Disable()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);

            // Cleared before the null look-at call below, so the torch target becomes null and the
            // tooltip stays hidden.
            _fallBackTarget = null;
            IgniteToolTip.Hide();

            OnLookingAtGameObjectChanged(null);
            base.Disable();
        }

        public void SetFallbackTarget(Transform target)
        {
            _fallBackTarget = target;
        }

        private void OnPlayerLookAtObject(MessengerEventPlayerLookAtObject args)
        {
            OnLookingAtGameObjectChanged(args.GameObject);
        }

        private void OnLookingAtGameObjectChanged(GameObject lookAtGameObject)
        {
            // The property pattern matches only a non-null IIgnitable whose Enabled is true.
            if (lookAtGameObject != null && lookAtGameObject.GetComponent<IIgnitable>() is { Enabled: true })
            {
                _objectHighlighter.StartHighlight(lookAtGameObject, ObjectHighlighter.HighlightColor.White);
                _activeTorchTool.SetTarget(lookAtGameObject.transform);
                IgniteToolTip.Show();
            }
            else
            {
                _objectHighlighter.StopHighlight();
                _activeTorchTool.SetTarget(_fallBackTarget);
                // With a fallback target set, the tooltip stays visible because the torch still
                // has something to aim at.
                if (_fallBackTarget == null)
                {
                    IgniteToolTip.Hide();
                }
            }
        }

        private void Update()
        {
            // Calls TurnOn or TurnOff only when the held state and the torch state differ, so
            // neither call repeats every frame.
            if (InputManager.Instance.PrimaryActionPressed && !_activeTorchTool.IsTurnedOn)
            {
                _activeTorchTool.TurnOn();
            }
            else if (!InputManager.Instance.PrimaryActionPressed && _activeTorchTool.IsTurnedOn)
            {
                _activeTorchTool.TurnOff();
            }
        }
    }
}
