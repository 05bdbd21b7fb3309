/*
 * Moves the sibling ScrollRect to a configured normalized position. _restOn chooses whether this
 * happens once in Start or every time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollViewResetter : MonoBehaviour
    {
        public enum ResetOn
        {
            OnStart,
            OnEnable
        }

        [SerializeField]
        private float _verticalPosition = 1f;
        /// <summary>
        /// Normalized positions run from 0 to 1, and the default of 1 on both axes puts the view at
        /// the top and at the right end.
        /// </summary>
        [SerializeField]
        private float _horizontalPosition = 1f;
        [SerializeField]
        private ResetOn _restOn;

        private ScrollRect _scroll;

        /// <summary>
        /// Fetched in Awake because OnEnable runs before Start; with ResetOn.OnEnable, the first
        /// reset would otherwise find _scroll null.
        /// </summary>
        private void Awake()
        {
            _scroll = GetComponent<ScrollRect>();
        }

        private void Start()
        {
            if (_restOn == ResetOn.OnStart)
            {
                InternalResetScroll();
            }
        }

        private void OnEnable()
        {
            if (_restOn == ResetOn.OnEnable)
            {
                InternalResetScroll();
            }
        }

        private void InternalResetScroll()
        {
            _scroll.verticalNormalizedPosition = _verticalPosition;
            _scroll.horizontalNormalizedPosition = _horizontalPosition;
        }
    }
}
