/*
 * Drives a Progressor from MessengerEventPickedUpObjectThrowingForceChanged by setting it to each
 * event's RelativeThrowingForce. It subscribes in Start and unsubscribes in OnDestroy.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using Doozy.Engine.Progress;
using UnityEngine;

namespace FireworksMania
{
    public class PickedUpObjectThrowingForceUIController : MonoBehaviour
    {
        [SerializeField]
        private Progressor _progressor;

        private void Start()
        {
            if (_progressor == null)
            {
                Debug.LogError("Missing Progressor", this);
                // Without a Progressor the listener is never added, so the handler never runs
                // against a null field.
                return;
            }
            Messenger.AddListener<MessengerEventPickedUpObjectThrowingForceChanged>(PickedUpObjectThrowingForceUIController_PickedUpObjectThrowingForceChanged);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPickedUpObjectThrowingForceChanged>(PickedUpObjectThrowingForceUIController_PickedUpObjectThrowingForceChanged);
        }

        private void PickedUpObjectThrowingForceUIController_PickedUpObjectThrowingForceChanged(MessengerEventPickedUpObjectThrowingForceChanged arg)
        {
            _progressor.SetProgress(arg.RelativeThrowingForce);
        }
    }
}
