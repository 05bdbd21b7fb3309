using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace FireworksMania.UI
{
    //Add this Script to a button then specify the URL
    //allows you to open an URL outside the game (in the standard browser)
    //useful for e.g. support site, steam rating site
    public class GotoUrlButton : MonoBehaviour
    {
        public string Url;

        public void GotoUrl()
        {
            // Logged before opening, with the full URL as the only event parameter.
            Analytics.CustomEvent("UrlOpened", new Dictionary<string, object>
            {
                { "Url", Url},
            });

            Application.OpenURL(Url);
        }
    }
}
