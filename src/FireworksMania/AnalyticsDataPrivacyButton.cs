using Unity.Services.Analytics;
using UnityEngine.UI;

namespace FireworksMania
{
    //Add ShowPrivacyPage to a button that enables players to review
    // PII data shared with Unity Analytics.
    //shows the privacy page in external browser
    public class AnalyticsDataPrivacyButton : Button
    {
        /// <summary>
        /// PrivacyUrl comes from the analytics service, so the browser opens its own data page.
        /// </summary>
        public void ShowPrivacyPage()
        {
            UnityEngine.Application.OpenURL(AnalyticsService.Instance.PrivacyUrl);
        }

        /// <summary>
        /// Wire to a button click so players can stop analytics collection.
        /// </summary>
        public void OptOut()
        {
            AnalyticsService.Instance.OptOut();
        }
    }
}
