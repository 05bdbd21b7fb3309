/*
 * Tracks whether an object is in use and raises inspector-wired UnityEvents when that changes.
 * BeginUse and EndUse only act on a real transition, so repeated calls invoke nothing. Disabling
 * the component ends any use in progress, so the end event still fires.
 */
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.Core.Behaviors
{
    [DisallowMultipleComponent]
    public class UseableBehavior : MonoBehaviour, IUseable
    {
        [SerializeField, Tooltip("Shown in the use tooltip, e.g. 'Open door'")]
        private string _customText;
        [SerializeField]
        private bool _showInteractionUI = true;
        [SerializeField]
        private bool _showHighlight = true;

        [Header("Events")]
        [SerializeField]
        private UnityEvent _onBeginUse = new UnityEvent();
        [SerializeField]
        private UnityEvent _onEndUse = new UnityEvent();

        public bool IsInUse { get; private set; }
        public bool ShowInteractionUI => _showInteractionUI;
        public bool ShowHighlight => _showHighlight;
        public string CustomText => _customText;

        public void BeginUse()
        {
            if (IsInUse)
            {
                return;
            }

            IsInUse = true;
            _onBeginUse.Invoke();
        }

        public void EndUse()
        {
            if (!IsInUse)
            {
                return;
            }

            IsInUse = false;
            _onEndUse.Invoke();
        }

        private void OnDisable()
        {
            EndUse();
        }
    }
}
