/*
 * Controls the mod workshop screen. It shows the terms-of-use view until GlobalSettings records
 * acceptance, and the mod browser after that. Its public methods change the mod.io local user's
 * subscribed and enabled mods, save the user, and refresh the subscriptions view, plus the
 * explorer view after unsubscribing from everything.
 */
using Doozy.Engine.UI;
using FireworksMania.Common;
using ModIO;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.Modding
{
    public class ModWorkshopView : MonoBehaviour
    {
        [SerializeField]
        private UIView _modBrowserView;
        [SerializeField]
        private UIView _modTermsOfUseView;
        [SerializeField]
        private UIButton _acceptButton;
        [SerializeField]
        private ModIO.UI.SubscriptionsView _subscribtionView;
        [SerializeField]
        private ModIO.UI.ExplorerView _explorerView;


        // Start is called before the first frame update
        void Start()
        {
            _acceptButton.gameObject.SetActive(false);
            RefreshUI();
        }

        private void RefreshUI()
        {
            if (GlobalSettings.ModTermsOfUseAccepted)
            {
                _modTermsOfUseView.Hide(false);
                _modBrowserView.Show(false);
            }
            else
            {
                _modTermsOfUseView.Show(false);
                _modBrowserView.Hide(false);
            }
        }

        public void AcceptTermsOfUse()
        {
            GlobalSettings.ModTermsOfUseAccepted = true;
            // Acceptance is stored in GlobalSettings, then the views are switched over.
            RefreshUI();
        }

        public void UnsubAllMods()
        {
            foreach(var modId in LocalUser.SubscribedModIds)
            {
                // An uninstall is started for each subscribed id with an empty callback, so
                // results are not awaited before the lists below are cleared.
                ModIO.ModManager.UninstallMod(modId, result => {});
            }

            // Clearing the enabled and subscribed ids and then saving makes the empty state
            // persist.
            LocalUser.EnabledModIds.Clear();
            LocalUser.SubscribedModIds.Clear();
            LocalUser.Save();
            
            _subscribtionView.Refresh();
            _explorerView.Refresh();
        }

        public void ActivateAllMods()
        {
            // Cleared first, so the enabled set ends up matching the subscribed ids.
            LocalUser.EnabledModIds.Clear();
            
            foreach(var modId in LocalUser.SubscribedModIds)
            {
                LocalUser.EnabledModIds.Add(modId);
            }

            LocalUser.Save();

            _subscribtionView.Refresh();
        }
        
        public void DeactivateAllMods()
        {
            // Subscriptions are kept; only the enabled set is emptied.
            LocalUser.EnabledModIds.Clear();

            LocalUser.Save();

            _subscribtionView.Refresh();
        }
    }
}
