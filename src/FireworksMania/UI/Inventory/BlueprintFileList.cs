/*
 * Builds the on-screen list of blueprint files and keeps only one of them selected. PopulateAsync
 * shows the loading indicator and destroys the old rows. It then loads the metadata for each path
 * in turn and creates one BlueprintListItemButton per file under the container. It yields a frame
 * after each row, so the list fills in gradually. Each button's own selection event runs through
 * BlueprintButtonSelected, which deselects every other tracked button and then raises OnSelected.
 * Files that fail to load are logged and skipped, while cancellation stops the whole run.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Persistence;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Profiling;

namespace FireworksMania.UI.Inventory
{
    public class BlueprintFileList : MonoBehaviour
    {
        /// <summary>
        /// Raised with the chosen button after all other rows have been deselected.
        /// </summary>
        public Action<BlueprintListItemButton> OnSelected;

        [Header("Common")]
        [SerializeField] private GameObject _blueprintItemsContainer;
        [SerializeField] private GameObject _loadingIndicator;

        [Header("Prefabs")]
        [SerializeField] private BlueprintListItemButton _blueprintListItemButtonPrefab;

        /// <summary>
        /// Rows created by the current population; MarkButtonAsOnlySelected walks this list, so it
        /// is cleared together with the container's children.
        /// </summary>
        private List<BlueprintListItemButton> _buttons = new List<BlueprintListItemButton>();

        /// <summary>
        /// Reports any missing inspector references, then starts with the loading indicator hidden.
        /// </summary>
        private void Awake()
        {
            if (_blueprintItemsContainer == null)
            {
                Debug.LogError("Missing '_blueprintItemsContainer'", this);
            }

            if (_loadingIndicator == null)
            {
                Debug.LogError("Missing '_loadingIndicator'", this);
            }

            if (_blueprintListItemButtonPrefab == null)
            {
                Debug.LogError("Missing '_blueprintListItemButtonPrefab'", this);
            }

            _loadingIndicator.SetActive(false);
        }

        /// <summary>
        /// Paths are handled in array order, one metadata load at a time, so the rows appear in the
        /// same order as blueprintFilePaths.
        /// </summary>
        public async UniTask PopulateAsync(string[] blueprintFilePaths, CancellationToken token)
        {
            ShowLoading();
            ClearFileList();

            // Await to give a frame for displaying the Loading indicator immediately (even with 0 files)
            await UniTask.NextFrame(token);

            foreach (var blueprintFilePath in blueprintFilePaths)
            {
                try
                {
                    // Checking both before and after the awaited load means a cancellation during
                    // the load never creates a row.
                    token.ThrowIfCancellationRequested();
                    var blueprintMetaData = await FireworksManager.Instance.BlueprintManager.LoadBlueprintMetaDataAsync(blueprintFilePath, token);
                    token.ThrowIfCancellationRequested();

                    var blueprintListItemButtonData = new BlueprintListItemButton.BlueprintButtonData(blueprintFilePath,
                                                                                                      blueprintMetaData.Description,
                                                                                                      blueprintMetaData.Author,
                                                                                                      blueprintMetaData.ModifiedUtc,
                                                                                                      blueprintMetaData.GameVersion,
                                                                                                      blueprintMetaData.Map);

                    var button = Instantiate(_blueprintListItemButtonPrefab, _blueprintItemsContainer.transform);
                    button.Populate(blueprintListItemButtonData);
                    // The lambda captures this specific button, so the selection handler knows
                    // which row raised the event.
                    button.OnSelected += () => BlueprintButtonSelected(button);
                    _buttons.Add(button);

                    // Yielding after each row spreads instantiation over frames and lets the
                    // indicator and new rows render while loading continues.
                    await UniTask.NextFrame(token);
                    token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Rethrowing keeps cancellation out of the general catch below; HideLoading is
                    // then not reached for this run.
                    throw; // Allow Cancellation let's it bubble
                }
                catch (Exception ex)
                {
                    // Any other failure is wrapped with the file path, logged, and the loop moves
                    // on, so one unreadable file only drops its own row.
                    Debug.LogException(new Exception($"Failed to load blueprint file '{blueprintFilePath}'", ex));
                }
            }

            // Also reached with an empty path array, in which case the indicator is shown for a
            // single frame.
            HideLoading();
        }

        /// <summary>
        /// Clears both the tracking list and the container; the children are destroyed rather than
        /// pooled.
        /// </summary>
        private void ClearFileList()
        {
            _buttons.Clear();

            foreach (Transform child in _blueprintItemsContainer.transform)
            {
                Destroy(child.gameObject);
            }
        }
        private void BlueprintButtonSelected(BlueprintListItemButton blueprintButton)
        {
            MarkButtonAsOnlySelected(blueprintButton);
            OnSelected?.Invoke(blueprintButton);
        }

        public void ShowLoading()
        {
            _loadingIndicator.SetActive(true);
        }

        public void HideLoading()
        {
            _loadingIndicator.SetActive(false);
        }

        /// <summary>
        /// Deselects every tracked button except selectedButton; passing null deselects all of
        /// them. The chosen row is not touched here because its own Select already highlighted it
        /// before raising the event that led here.
        /// </summary>
        private void MarkButtonAsOnlySelected(BlueprintListItemButton selectedButton)
        {
            foreach (var button in _buttons)
            {
                if (selectedButton == null || selectedButton != button)
                {
                    button.Deselect();
                }
            }
        }
    }
}
