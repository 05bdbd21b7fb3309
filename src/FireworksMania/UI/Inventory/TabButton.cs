/*
 * A single tab that mirrors its selected state on a UI button and a highlight object. Select also
 * raises OnTabSelected, which a tab group listens to in order to deselect the other tabs. Deselect
 * raises nothing.
 */
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.UI.Inventory
{
    [RequireComponent(typeof(UIButton))]
    public class TabButton : MonoBehaviour
    {
        private UIButton _button;

        [Header("Common")]
        [SerializeField] private GameObject _highlightUI;

        [Header("Events")]
        public UnityEvent OnTabSelected;

        private void Awake()
        {
            _button = GetComponent<UIButton>();
            if(_highlightUI == null)
            {
                Debug.LogError("Missing Highlight UI gameobject", this);
            }
        }

        public void Select()
        {
            _button.SelectButton();
            // Throws if the highlight object is unassigned; Awake only logs that case.
            _highlightUI.SetActive(true);
            OnTabSelected?.Invoke();
        }

        public void Deselect()
        {
            _button.DeselectButton();
            _highlightUI.SetActive(false);
        }
    }
}
