using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Interactions
{
    /// <summary>
    /// Holds one grabbed object at a fixed distance in front of this transform. The object is made
    /// kinematic while held, and a beam is drawn to it.
    /// </summary>
    public class LaserPointer : MonoBehaviour
    {
        [Header("General")]
        [SerializeField]
        private Laserbeam _laserbeam;
        [SerializeField]
        private PlacementMarker _placementMarker;
        [SerializeField]
        private float _holdDistance = 2f;

        private GameObject _grabbedGameObject;
        private Rigidbody _grabbedRigidbody;
        private Quaternion _grabbedRotationOffset;
        private bool _wasKinematic;
        private bool _isHolding;
        private bool _isBeamShown;

        private void Awake()
        {
            if (_laserbeam == null)
            {
                Debug.LogError("Missing Laserbeam", this);
            }

            if (_placementMarker == null)
            {
                Debug.LogError("Missing PlacementMarker", this);
            }
        }

        public void Grab(GameObject target)
        {
            // Only one object is held at a time. Grabbing again drops the current object first,
            // restoring its kinematic state and broadcasting the drop.
            if (_isHolding)
            {
                Drop();
            }

            _grabbedGameObject = target;
            // The target's rotation relative to the pointer. HoldInFront reapplies it, so the
            // object keeps its orientation as the pointer turns.
            _grabbedRotationOffset = Quaternion.Inverse(transform.rotation) * target.transform.rotation;
            _grabbedRigidbody = target.GetComponent<Rigidbody>();
            if (_grabbedRigidbody != null)
            {
                // Remembered so Drop restores it. Objects without a Rigidbody are only moved.
                _wasKinematic = _grabbedRigidbody.isKinematic;
                _grabbedRigidbody.isKinematic = true;
            }

            _isHolding = true;
            HoldInFront();
            Messenger.Broadcast(new MessengerEventPhysicsToolGrabbedGameObject(target));
        }

        public void Drop()
        {
            if (!_isHolding)
            {
                return;
            }

            if (_isBeamShown)
            {
                _laserbeam.StopBeam();
                _placementMarker.ResetMarker();
            }

            if (_grabbedRigidbody != null)
            {
                _grabbedRigidbody.isKinematic = _wasKinematic;
            }

            // State is cleared before the broadcast, so listeners already see the pointer as
            // empty.
            var dropped = _grabbedGameObject;
            _grabbedGameObject = null;
            _grabbedRigidbody = null;
            _isHolding = false;
            _isBeamShown = false;
            Messenger.Broadcast(new MessengerEventPhysicsToolDroppedGameObject(dropped));
        }

        private void Update()
        {
            if (!_isHolding || _grabbedGameObject == null)
            {
                return;
            }

            HoldInFront();

            // NOTE: the beam and marker start once this tool is active, as Grab may come before the tool is enabled
            if (!_isBeamShown)
            {
                // A made-up hit at the object's pivot with an up normal, so the attach effect sits
                // at the object's origin.
                _laserbeam.StartBeam(_grabbedGameObject, new RaycastHit { point = _grabbedGameObject.transform.position, normal = Vector3.up });
                _placementMarker.ShowMarkerFor(_grabbedGameObject.transform);
                _isBeamShown = true;
            }

            // The mid point is halfway to the held object; with _holdDistance 2 it is 1 unit
            // ahead.
            _laserbeam.UpdateBeam(transform.position, transform.position + transform.forward * (_holdDistance * 0.5f));
        }

        private void HoldInFront()
        {
            _grabbedGameObject.transform.position = transform.position + transform.forward * _holdDistance;
            _grabbedGameObject.transform.rotation = transform.rotation * _grabbedRotationOffset;
        }
    }
}
