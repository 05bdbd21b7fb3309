/*
 * Tracks which object the camera's center ray hits within a set distance and layer mask, and
 * broadcasts a MessengerEventPlayerLookAtObject when that object changes. Each Update casts the
 * ray. A miss clears the current object and broadcasts null, while a hit replaces the current
 * object only when no closer or equally close hit is remembered. A change of tool item broadcasts
 * the current object again so listeners can refresh.
 */
using FireworksMania.Common;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using System;
using UnityEngine;

namespace FireworksMania.Interactions
{
    public class LookingAtGameObject : MonoBehaviour
    {
        [SerializeField]
        private float _interactDistance = 10f;
        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private LayerMask _mask = 0;

        private GameObject _currentLookingAtGameObject;
        public GameObject CurrentLookingAtGameObject => _currentLookingAtGameObject;

        [Obsolete("Use Messenger instead")]
        public Action<GameObject> OnLookingAtGameObjectChanged;
        /// <summary>
        /// Distance of the accepted hit; 0 means no hit is remembered.
        /// </summary>
        private float _closestKnownRayHitDistance = 0;


        // Start is called before the first frame update
        void Start()
        {
            if (_camera == null)
            {
                Debug.LogError("LookingAtInteractable: No camera referenced!");
                // Disabling stops Update, so no ray is cast without a camera; the listener below
                // is still added.
                this.enabled = false;
            }

            Messenger.AddListener<MessengerEventToolItemChanged>(OnToolItemChanged);
        }

        private void OnDestroy()
        {
            // Removes the listener that Start added.
            Messenger.RemoveListener<MessengerEventToolItemChanged>(OnToolItemChanged);
        }

        // Update is called once per frame
        void Update()
        {
            LookForGameObject();
        }

        private void LookForGameObject()
        {
            if (Physics.Raycast(CenterRay(), out RaycastHit rayHit, _interactDistance, _mask))
            {
                var thingWeHit = rayHit.collider.gameObject;

                // Keeps the current object when the same one is hit again, or when the new hit is
                // no closer than the remembered one. For example, with A remembered at 3 m, a hit
                // on B at 5 m is ignored and A stays current, while B at 2 m replaces it. A miss
                // resets the distance to 0, which lets the next hit through.
                if ((_currentLookingAtGameObject != null
                    && _currentLookingAtGameObject == thingWeHit)
                    || (_closestKnownRayHitDistance > 0 && _closestKnownRayHitDistance <= rayHit.distance)
                    )
                {
                    return;
                }

                _closestKnownRayHitDistance = rayHit.distance;

                // Broadcasts null before the new object is announced, so listeners see the old one
                // cleared first.
                ResetCurrentLookingAt();

                _currentLookingAtGameObject = thingWeHit;

                InvokeOnLookingAtGameObjectChanged();
            }
            else
            {
                ResetCurrentLookingAt();
            }
        }
        private void OnToolItemChanged(MessengerEventToolItemChanged args)
        {
            InvokeOnLookingAtGameObjectChanged();
        }
        private void InvokeOnLookingAtGameObjectChanged()
        {
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(_currentLookingAtGameObject));
        }

        private void ResetCurrentLookingAt()
        {
            _closestKnownRayHitDistance = 0;
            _currentLookingAtGameObject = null;
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(null));
        }

        private Ray CenterRay()
        {
            // Viewport coordinates (0.5, 0.5) are the screen center.
            return _camera.ViewportPointToRay(Vector3.one * 0.5f);
        }
    }
}
