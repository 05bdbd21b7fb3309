/*
 * Shows one inventory entry as a button. UpdateUI fills the name label and icon from the assigned
 * definition, then checks the inventory manager's lock data to hide the slot, show a locked
 * placeholder, or leave it normal. The localized "locked" text arrives through StringChanged and
 * re-runs UpdateUI, so the label follows language changes. A click raises Clicked with the
 * assigned definition.
 */
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Inventory;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace FireworksMania.UI.Inventory
{
    public class InventoryItemSlotButton : MonoBehaviour
    {
        [Header("Entity Definition")]
        public BaseInventoryEntityDefinition Item;

        [Header("Localization")]
        [SerializeField] private LocalizedString _lockedLocalizedString;
        /// <summary>
        /// Fallback label used until the localized string first reports a value.
        /// </summary>
        private string _lockedText = "Locked";

        [Header("Icons")]
        [SerializeField] private Image _itemIcon;
        [SerializeField] private GameObject _lockedVisual;

        [Header("Parts")]
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private Doozy.Engine.UI.UIButton _button;

        public Action<BaseInventoryEntityDefinition> Clicked;

        private void Awake()
        {
            // Subscribing makes the localized string report its value, possibly before Item is
            // assigned; UpdateUI does nothing while Item is null.
            _lockedLocalizedString.StringChanged += LockedLocalizedString_StringChanged;
        }

        private void OnDestroy()
        {
            _lockedLocalizedString.StringChanged -= LockedLocalizedString_StringChanged;
        }

        private void LockedLocalizedString_StringChanged(string value)
        {
            _lockedText = value;
            UpdateUI();
        }

        public void UpdateUI()
        {
            if (Item != null)
            {
                _nameLabel.text = Item.ItemName;

                if (Item.Icon != null)
                {
                    _itemIcon.sprite = Item.Icon;
                }

                // Resets everything to the unlocked look first, so a slot that was locked and is
                // now unlocked shows normally when UpdateUI runs again.
                _itemIcon.color = Color.white;
                _itemIcon.gameObject.SetActive(true);
                gameObject.SetActive(true);
                _lockedVisual.gameObject.SetActive(false);

                var lockedState = InventoryManager.Instance.GetLockedEntityDefinition(Item.Id);
                // An entity is treated as locked only when it has a lock entry and the player has
                // not unlocked it. With no lock entry, it is always available.
                if (lockedState != null && InventoryManager.Instance.IsUnlockedByPlayer(Item.Id) == false)
                {
                    if (lockedState.ShowInInventoryWhenLocked)
                    {
                        _itemIcon.gameObject.SetActive(false);
                        _lockedVisual.gameObject.SetActive(true);
                        _nameLabel.text = _lockedText;
                    }
                    else
                    {
                        // Hides the whole slot. The page manager's tab check then sees the slot as
                        // inactive.
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        public void OnClick()
        {
            Clicked?.Invoke(Item);
        }
    }
}
