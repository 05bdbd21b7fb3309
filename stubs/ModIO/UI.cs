// Stand-in for the mod.io browser UI views: Refresh only counts.
using UnityEngine;

namespace ModIO.UI
{
    public class SubscriptionsView : MonoBehaviour
    {
        public int RefreshCount { get; private set; }

        public void Refresh()
        {
            RefreshCount++;
        }
    }

    public class ExplorerView : MonoBehaviour
    {
        public int RefreshCount { get; private set; }

        public void Refresh()
        {
            RefreshCount++;
        }
    }
}
