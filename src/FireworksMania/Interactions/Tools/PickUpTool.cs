/*
 * Lets the player pick up, rotate, throw and drop physics objects, driven by input polled in
 * Update and by messenger events. Look-at events keep the current target and its pickup tooltip in
 * step. CanPickUpObject gates both the tooltip and the actual pickup with the same rules. A pickup
 * broadcasts a None tool-menu selection and turns the ignite tool on for ignitable objects.
 * Dropping or throwing resets the tooltips, the rotation lock and the ignite tool, then broadcasts
 * a dropped event. Choosing any real tool from the menu while holding drops the object, and
 * Disable drops it and clears the look target.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using FireworksMania.UI;
using UnityEngine;

namespace FireworksMania.Interactions.Tools {
    
    public class PickUpTool : BaseTool {
        [Header("General")]
        [SerializeField]
        private ObjectPickup _objectPickup;

        [SerializeField]
        private IgniteTool _igniteTool;

        [Header("Tooltips")]
        [SerializeField]
        private TooltipMetadata _tooltipIgnite;

        [SerializeField]
        private TooltipMetadata _tooltipThrow;

        [SerializeField]
        private TooltipMetadata _tooltipPickup;

        [SerializeField]
        private TooltipMetadata _tooltipBeginRotate;

        [SerializeField]
        private TooltipMetadata _tooltipRotate;

        
        /// <summary>
        /// Set only through OnLookingAtGameObjectChanged, and may be null; TryPickUpObject acts on
        /// whatever object this holds when interact is pressed.
        /// </summary>
        private GameObject _currentLookingAtGameObject;

        /// <summary>
        /// Inclusive upper mass limit checked in CanPickUpObject: a rigidbody of mass 20 can be
        /// lifted, one of mass 20.5 cannot.
        /// </summary>
        private float _maxPickupWeight = 20f;

        /// <summary>
        /// Backing field for UserRotation; write through the property so the rotation-lock message
        /// is sent.
        /// </summary>
        private bool _userRotation = false;

        private void Awake() {
            AnimateOnEnable = false;
        }

        private void Start() {
            if (_objectPickup == null) {
                Debug.LogError("Missing ObjectPickup", this);
            }

            if (_igniteTool == null) {
                Debug.LogError("Missing IgniteTool", this);
            }

            // Both handlers return early while this component is not active and enabled; OnDestroy
            // removes them again.
            Messenger.AddListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
            Messenger.AddListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        public override void Enable() {
            _tooltipIgnite.Hide();
            _tooltipPickup.Hide();
            _tooltipThrow.Hide();
            _tooltipBeginRotate.Hide();
            _tooltipRotate.Hide();

            base.Enable();
        }

        public override void Disable() {
            // Dropping first resets tooltips and the ignite tool; passing null then hides the
            // pickup tooltip on the looked-at object and clears the stale target.
            TryDropObject();
            OnLookingAtGameObjectChanged(null);
            base.Disable();
        }

        private void Update() {
            // Rotation input is applied on every frame the flag is set, before the button checks
            // below get a chance to clear it.
            if (UserRotation) {
                _objectPickup.Rotate(InputManager.Instance.RotateAxisDelta);
            }

            // Order matters here: while holding, interact starts rotation instead of a pickup, and
            // each of the first three branches returns, so throw input is not handled on that
            // frame.
            if (InputManager.Instance.InteractActionTriggered && _objectPickup.IsHoldingObject) {
                UserRotation = true;
                _tooltipBeginRotate.Hide();
                _tooltipRotate.Show();
                return;
            }

            // Releasing interact ends rotation, and the UserRotation setter sends the request to
            // unlock the player's view.
            if (InputManager.Instance.InteractActionCanceled && _objectPickup.IsHoldingObject) {
                UserRotation = false;
                _tooltipBeginRotate.Show();
                _tooltipRotate.Hide();
                return;
            }

            if (InputManager.Instance.InteractActionTriggered && !_objectPickup.IsHoldingObject) {
                TryPickUpObject();
                return;
            }

            // Called on every frame the secondary action reports pressed, so the force keeps
            // growing while it is held; the release below then throws.
            if (InputManager.Instance.SecondaryActionPressed && _objectPickup.IsHoldingObject) {
                _objectPickup.IncreaseThrowingForce();
            }

            if (InputManager.Instance.SecondaryActionCanceled && _objectPickup.IsHoldingObject) {
                TryThrowObject();
            }
        }

        /// <summary>
        /// The rules are checked again at press time because the target may have moved out of reach
        /// since its tooltip was shown.
        /// </summary>
        private void TryPickUpObject() {
            Rigidbody targetRigidBody = null;
            if (CanPickUpObject(_currentLookingAtGameObject, out targetRigidBody)) {
                _objectPickup.Pickup(targetRigidBody);
                // A None selection makes ToolsManager disable every slot tool; this class's own
                // handler ignores None, so the held object is kept.
                Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.None));
                
                _tooltipThrow.Show();
                _tooltipBeginRotate.Show();

                IIgnitable ignitable = null;
                // The ignite tool stays on only for ignitable objects, with the held object's
                // transform given to it as a fallback target.
                if (CanBeIgnited(_currentLookingAtGameObject, out ignitable)) {
                    _igniteTool.Enable();
                    _igniteTool.SetFallbackTarget(_currentLookingAtGameObject.transform);
                }
                else {
                    _igniteTool.Disable();
                }
            }
        }

        /// <summary>
        /// True when the object has an IIgnitable component, which is also returned through the out
        /// parameter; the object must not be null.
        /// </summary>
        private bool CanBeIgnited(GameObject objectToTryIgnite, out IIgnitable ignitable) {
            var ignitableComponent = objectToTryIgnite.GetComponent<IIgnitable>();
            ignitable = ignitableComponent;
            if (ignitableComponent == null) {
                return false;
            }

            return true;
        }

        private bool CanPickUpObject(GameObject objectToTryPickUp, out Rigidbody objectRigidbody) {
            objectRigidbody = null;

            if (objectToTryPickUp == null) {
                return false;
            }

            var useableComponent = objectToTryPickUp.GetComponent<IUseable>();
            var ignoreComponent = objectToTryPickUp.GetComponent<IIgnorePickUpBehavior>();
            // && binds tighter than ||, so any IUseable object is rejected, while an ignore
            // component rejects only when ShouldBeIgnored is true.
            if (useableComponent != null || ignoreComponent != null && ignoreComponent.ShouldBeIgnored) {
                return false;
            }

            // Only one object can be held: while something is held nothing else counts as
            // pickable, so no pickup tooltip is shown either.
            if (!_objectPickup.IsHoldingObject && _objectPickup.IsObjectWithinReach(objectToTryPickUp.transform)) {
                objectRigidbody = objectToTryPickUp.GetComponent<Rigidbody>();
                if (objectRigidbody != null && objectRigidbody.mass <= _maxPickupWeight) {
                    return true;
                }
            }

            return false;
        }

        private void OnPlayerLookAtObject(MessengerEventPlayerLookAtObject args) {
            if (!isActiveAndEnabled) {
                return;
            }
            OnLookingAtGameObjectChanged(args?.GameObject);
        }

        private void OnLookingAtGameObjectChanged(GameObject lookingAtObject) {
            // The previous object's tooltip is hidden only when the target really changes; looking
            // at the same object again skips the hide and sends the show once more.
            if (lookingAtObject != _currentLookingAtGameObject && _currentLookingAtGameObject != null) {
                Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipPickup, _currentLookingAtGameObject, false, ""));
            }
            
            _currentLookingAtGameObject = lookingAtObject;

            Rigidbody rb = null;
            if (CanPickUpObject(lookingAtObject, out rb)) {
                Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipPickup, _currentLookingAtGameObject, true, ""));
            }
        }

        /// <summary>
        /// Any real tool choice drops the held object; None, which this class itself broadcasts on
        /// pickup, is ignored.
        /// </summary>
        private void OnToolMenuItemSelected(MessengerEventToolMenuItemSelected arg) {
            if (!isActiveAndEnabled) {
                return;
            }

            if (arg.Type != MessengerEventToolMenuItemSelected.ToolMenuItemType.None) {
                TryDropObject();
            }
        }

        /// <summary>
        /// Does nothing when there is no ObjectPickup or nothing is held, so Disable can call it
        /// without checking first.
        /// </summary>
        private void TryDropObject() {
            if (_objectPickup != null && _objectPickup.IsHoldingObject) {
                _objectPickup.Drop();

                _tooltipIgnite.Hide();
                _tooltipThrow.Hide();
                _tooltipBeginRotate.Hide();
                _tooltipRotate.Hide();

                UserRotation = false;
                _igniteTool.Disable();
                // ToolsManager reacts to this by switching back to the previously selected slot
                // tool, unless the spawn tool is active.
                Messenger.Broadcast(new MessengerEventPickUpToolDroppedObject());
            }
        }

        /// <summary>
        /// There is no holding check here; Update calls this only while an object is held.
        /// </summary>
        private void TryThrowObject() {
            _objectPickup.Throw();
            _tooltipIgnite.Hide();
            _tooltipThrow.Hide();
            _tooltipBeginRotate.Hide();
            _tooltipRotate.Hide();

            UserRotation = false;
            _igniteTool.Disable();
            Messenger.Broadcast(new MessengerEventPickUpToolDroppedObject());
        }

        private void OnDestroy() {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
            Messenger.RemoveListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        /// <summary>
        /// A rotation-lock request goes out only when the value changes, so setting the same value
        /// again sends no message.
        /// </summary>
        private bool UserRotation {
            get { return _userRotation; }
            set {
                if (_userRotation != value) {
                    _userRotation = value;
                    Messenger.Broadcast(new MessengerEventPlayerLockRotationRequest(value));
                }
            }
        }
    }
}
