/*
 * Keeps one tab and its page active at a time. Start hooks each tab's selection event and selects
 * the first active tab. On selection, every other tab is deselected, all pages are hidden, and the
 * page at the selected tab's index is shown. Tabs and pages must therefore be listed in matching
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania.UI.Inventory
{
    public class TabGroup : MonoBehaviour
    {
        [SerializeField] private List<TabButton> _tabButtons;
        private TabButton _selectedTabButton;

        [SerializeField] private List<GameObject> _tabPages;

        private void Start()
        {
            foreach (var tabButton in _tabButtons)
            {
                // The lambda captures each loop's own tabButton, so each listener reports the tab
                // that raised it.
                tabButton.OnTabSelected.AddListener(() => OnTabSelected(tabButton));
            }

            // If no tab is active at Start, nothing is selected and the pages keep their scene
            // state.
            _tabButtons.FirstOrDefault(x => x.isActiveAndEnabled)?.Select();
        }

        public void OnTabSelected(TabButton button)
        {
            _selectedTabButton = button;
            ResetTabs();
            ResetPages();
            _tabPages[_tabButtons.IndexOf(_selectedTabButton)].SetActive(true);

        }

        private void ResetPages()
        {
            foreach (var tabPage in _tabPages)
            {
                tabPage.SetActive(false);
            }
        }

        private void ResetTabs()
        {
            foreach (var tabButton in _tabButtons)
            {
                if (_selectedTabButton != null && _selectedTabButton == tabButton) { continue; }
                tabButton.Deselect();
            }
        }
    }
}
