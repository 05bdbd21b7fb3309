/*
 * Rebuilds the map selection list. Refresh hides the list, shows a loading panel and starts a
 * coroutine. The coroutine clears the old buttons, waits for ModManager to refresh its map data,
 * and then creates one MapSelectionButton for each MapDataItems entry. _currentRunningCoroutine
 * blocks overlapping rebuilds and is cleared when the coroutine ends or the object is disabled.
 */
using FireworksMania.Modding;
using System.Collections;
using UnityEngine;

namespace FireworksMania
{
    public class MapSelectionUIController : MonoBehaviour
    {
        [SerializeField]
        private MapSelectionButton _mapSelectButtonPrefab;
        [SerializeField]
        private GameObject _mapButtonListContainer;
        [SerializeField]
        private GameObject _mapButtonListScrollview;
        [SerializeField]
        private GameObject _mapLoadingPanel;

        private Coroutine _currentRunningCoroutine;

        void Start()
        {
            if (_mapSelectButtonPrefab == null)
            {
                Debug.LogError("Missing MapSelectButtonPrefab", this);
            }
        }

        void OnDisable()
        {
            // Deactivating the GameObject stops its coroutines before they reach the last line of
            // InternalRefresh, so the guard is cleared here. Otherwise every later Refresh call
            // would be rejected.
            _currentRunningCoroutine = null;
        }

        public void Refresh()
        {
            if (_currentRunningCoroutine != null)
            {
                Debug.LogWarning("MapSelectionUIManager Refresh Coroutine already running - can't start a new one!");
                return;
            }

            _mapButtonListScrollview.SetActive(false);
            _mapLoadingPanel.SetActive(true);
            _currentRunningCoroutine = StartCoroutine(InternalRefresh());
        }

        private IEnumerator InternalRefresh()
        {
            foreach (Transform child in _mapButtonListContainer.transform)
            {
                // Destroy takes effect at the end of the frame, so iterating the children while
                // destroying them does not skip any.
                Destroy(child.gameObject);
            }

            yield return ModManager.Instance.RefreshMapModDataItems();

            _mapButtonListScrollview.SetActive(true);
            _mapLoadingPanel.SetActive(false);

            foreach (var item in ModManager.Instance.MapDataItems)
            {
                var buttonInstance = Instantiate(_mapSelectButtonPrefab, _mapButtonListContainer.transform);
                buttonInstance.Setup(item);

                // Buttons appear one every 0.025 s, so 40 maps take about one second to fill in.
                yield return new WaitForSeconds(0.025f);
            }

            _currentRunningCoroutine = null;
        }
    }
}
