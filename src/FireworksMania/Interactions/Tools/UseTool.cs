/*
 * Lets the player interact with IUseable objects while this tool is active. Look-at events from
 * the Messenger decide which object is the current target. A dynamic tooltip is broadcast to show
 * or hide on that target, and Update starts or ends its use from the interact input. Separately,
 * useables entering or leaving this object's trigger collider are highlighted. The listener added
 * in Start is removed in OnDestroy.
 */
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class UseTool : BaseTool
    {
        [Header("General")]
        [SerializeField] private ObjectHighlighter _objectHighlighter;

        [Header("Tooltips")]
        [SerializeField] private TooltipMetadata _tooltipUse;
        
        /// <summary>
        /// Holds the IUseable of the looked-at object, or null when it has none; Update only reads
        /// input while this is set.
        /// </summary>
        private IUseable _currentLookingAtUseable;
        /// <summary>
        /// Holds the last looked-at object even when it has no IUseable, so its tooltip can still
        /// be hidden when the view moves away.
        /// </summary>
        private GameObject _currentLookingAtGameObject;
        
        private void Awake()
        {
            AnimateOnEnable = false;
        }
        
        private void Start()
        {
            if (_objectHighlighter == null)
            {
                Debug.LogError("Missing ObjectHighlighter", this);
            }
            
            Messenger.AddListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
        }

        public override void Enable()
        {
            // The tooltip stays hidden after enabling until a look-at event finds a useable.
            _tooltipUse.Hide();
            
            base.Enable();
        }

        public override void Disable()
        {   
            // Passing null runs the change path, which ends any use in progress and hides the
            // tooltip on the current object, so nothing stays in use after the tool is switched
            // off.
            OnLookingAtGameObjectChanged(null);
            
            base.Disable();
        }

        private void OnPlayerLookAtObject(MessengerEventPlayerLookAtObject args)
        {
            // Events that arrive while the tool is disabled are ignored, so a hidden tool neither
            // tracks targets nor shows tooltips.
            if (!isActiveAndEnabled)
            {
                return;
            }
            
            // A null event counts the same as looking at nothing.
            OnLookingAtGameObjectChanged(args?.GameObject);
        }

        private void OnLookingAtGameObjectChanged(GameObject lookingAtObject)
        {   
            // Use is ended and the tooltip hidden only when the target changes; looking at the
            // same object again skips this step but still sends the show broadcast below.
            if (lookingAtObject != _currentLookingAtGameObject)
            {
                if (_currentLookingAtUseable != null && _currentLookingAtUseable.IsInUse)
                {
                    _currentLookingAtUseable.EndUse();
                }
                
                if (_currentLookingAtGameObject != null)
                {
                    Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipUse, _currentLookingAtGameObject, false));
                }
            }
            
            // The useable is looked up again on every event, so a target without IUseable clears
            // it and stops input handling in Update.
            _currentLookingAtUseable = lookingAtObject?.GetComponent<IUseable>();
            _currentLookingAtGameObject = lookingAtObject;
            
            if (_currentLookingAtUseable != null && _currentLookingAtUseable.ShowInteractionUI)
            {
                Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipUse, _currentLookingAtGameObject, true, _currentLookingAtUseable.CustomText));
            }
        }

        private void Update()
        {
            if (_currentLookingAtUseable != null)
            {
                // The IsInUse checks keep BeginUse and EndUse from running twice in a row.
                if (InputManager.Instance.InteractActionTriggered && !_currentLookingAtUseable.IsInUse)
                {
                    _currentLookingAtUseable.BeginUse();
                }
                
                if (InputManager.Instance.InteractActionCanceled && _currentLookingAtUseable.IsInUse)
                {
                    _currentLookingAtUseable.EndUse();
                }
            }
        }
        
        private void OnTriggerEnter(Collider other)
        {
            // Highlighting follows the trigger collider rather than the look-at target, and
            // applies only to useables whose ShowHighlight is set.
            IUseable useable = other.gameObject.GetComponent<IUseable>();
            
            if (useable != null && useable.ShowHighlight)
            {
                _objectHighlighter.StartHighlight(other.gameObject, ObjectHighlighter.HighlightColor.White);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            IUseable useable = other.gameObject.GetComponent<IUseable>();
            
            if (useable != null && useable.ShowHighlight)
            {
                _objectHighlighter.StopHighlight(other.gameObject);
            }
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
        }
    }
}
