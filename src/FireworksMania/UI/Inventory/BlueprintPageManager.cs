/*
 * Drives the blueprint inventory page. It fills the file list at Start and again after each save
 * or delete, and it remembers the last row the list reports as selected. Load, save, overwrite,
 * delete and clear actions go through named popups to the BlueprintManager. While a popup is open,
 * the input context is switched to TextInput and restored when either popup button is pressed. The
 * player transform captured from the spawn message is passed along when blueprints are spawned.
 * One cancellation token, tied to this component's destruction, is shared by all the async work
 * here.
 */
using Cysharp.Threading.Tasks;
using Doozy.Engine;
using Doozy.Engine.UI;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Persistence;
using FireworksMania.Input;
using System;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.UI.Inventory
{
    public class BlueprintPageManager : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private BlueprintFileList _blueprintFileList;

        [Header("Events")]
        [SerializeField] private UnityEvent OnLoading;
        [SerializeField] private UnityEvent OnLoadingCompleted;

        [Header("Popup names")]
        [SerializeField] private string _popupDeleteBlueprint;
        [SerializeField] private string _popupClearFireworks;
        [SerializeField] private string _popupOverwriteBlueprint;
        [SerializeField] private string _popupSaveAsBlueprintName;

        /// <summary>
        /// Set from the file list's OnSelected event; it stays null until a row is picked and is
        /// reset to null after a delete.
        /// </summary>
        private BlueprintListItemButton _selectedBlueprintButton;
        /// <summary>
        /// Created in Awake from GetCancellationTokenOnDestroy, so pending loads and saves are
        /// cancelled when this component is destroyed.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Filled only when a MessengerEventPlayerSpawned message arrives; until then it is null.
        /// </summary>
        private Transform _playerTransform;

        private void Awake()
        {
            if (_blueprintFileList == null)
            {
                Debug.LogError($"Missing {nameof(_blueprintFileList)} gameobject", this);
            }

            _blueprintFileList.OnSelected += btn => OnBlueprintFileListButtonSelected(btn);
            _cancellationToken = this.GetCancellationTokenOnDestroy();

            // Registered in Awake so a spawn message sent before Start is still received.
            Messenger.AddListener<MessengerEventPlayerSpawned>(PlayerSpawned);
        }

        private void PlayerSpawned(MessengerEventPlayerSpawned arg)
        {
            _playerTransform = arg.Player.transform;
            if (_playerTransform == null)
            {
                Debug.LogError("Missing Player Transform", this);
            }
        }

        private void Start()
        {
            RefreshBlueprintList();
        }

        private void OnBlueprintFileListButtonSelected(BlueprintListItemButton button)
        {
            _selectedBlueprintButton = button;
        }

        /// <summary>
        /// Parameterless overload so UI events can trigger a refresh with the destroy-bound token.
        /// </summary>
        public void RefreshBlueprintList()
        {
            RefreshBlueprintList(_cancellationToken);
        }

        /// <summary>
        /// Fires OnLoading, lists the blueprint paths while the indicator is shown, and then hands
        /// the indicator over to PopulateAsync, which shows it again while rows are built. Being
        /// async void, it returns to the caller at the first await.
        /// </summary>
        public async void RefreshBlueprintList(CancellationToken token)
        {
            OnLoading?.Invoke();
            _blueprintFileList.ShowLoading();

            string[] blueprintFilePaths = await FireworksManager.Instance.BlueprintManager.GetBlueprintFilePathsAsync(token);
            token.ThrowIfCancellationRequested();

            _blueprintFileList.HideLoading();

            await _blueprintFileList.PopulateAsync(blueprintFilePaths, token);
            token.ThrowIfCancellationRequested();

            // Reached only if neither the path listing nor the population was cancelled.
            OnLoadingCompleted?.Invoke();
        }

        /// <summary>
        /// Asks for confirmation before clearing fireworks; the current input context is captured
        /// before switching to TextInput, so both buttons can restore it.
        /// </summary>
        public void ClearFireworks()
        {
            var popup = UIPopup.GetPopup(_popupClearFireworks);
            var previousContext = InputManager.Instance.CurrentContext;
            InputManager.Instance.SetContext(InputContext.TextInput);

            popup.Data.SetButtonsCallbacks(
                () =>
                {
                    FireworksManager.Instance.ClearFireworks();
                    popup.Hide(instant: false);
                    InputManager.Instance.SetContext(previousContext);
                },
                () =>
                {
                    popup.Hide(instant: false);
                    InputManager.Instance.SetContext(previousContext);
                });
            popup.Show(instant: false);
        }

        /// <summary>
        /// Does nothing without a selection; otherwise it hides the inventory first and then loads
        /// the selected file's blueprint at the player's transform.
        /// </summary>
        public async void LoadSelected()
        {
            if (_selectedBlueprintButton != null)
            {
                GameEventMessage.SendEvent(PlayerUIManager.EventIds.HideInventory);
                await FireworksManager.Instance.BlueprintManager.LoadAndSpawnAsync(_selectedBlueprintButton.Data.FilePath, _playerTransform, _cancellationToken);
            }
        }

        /// <summary>
        /// Overwrites the selected blueprint after confirmation by saving under its file name
        /// without extension. The refresh runs only after the save has completed, so the new
        /// modified time is listed.
        /// </summary>
        public void SaveSelectedBlueprint()
        {
            if (_selectedBlueprintButton != null)
            {
                var popup = UIPopup.GetPopup(_popupOverwriteBlueprint);
                var previousContext = InputManager.Instance.CurrentContext;
                InputManager.Instance.SetContext(InputContext.TextInput);

                popup.Data.SetButtonsCallbacks(
                    async () =>
                    {
                        popup.Hide(instant: false);
                        // Popup and input context are restored before the save is awaited, so the
                        // UI is usable again while the save runs.
                        InputManager.Instance.SetContext(previousContext);
                        await FireworksManager.Instance.BlueprintManager.SaveAsAsync(_selectedBlueprintButton.Data.FileNameWithoutExtension, _cancellationToken);
                        RefreshBlueprintList(_cancellationToken);
                    },
                    () =>
                    {
                        popup.Hide(instant: false);
                        InputManager.Instance.SetContext(previousContext);
                    });
                popup.Show(instant: false);
            }
        }

        /// <summary>
        /// Saves under the name typed into the popup's first TMP_InputField. If the field is
        /// missing or empty, nothing is saved. Both paths then set the context to GameInventory
        /// instead of a captured previous context.
        /// </summary>
        public void SaveAs()
        {
            var popup = UIPopup.GetPopup(_popupSaveAsBlueprintName);
            InputManager.Instance.SetContext(InputContext.TextInput);

            popup.Data.SetButtonsCallbacks(
                async () =>
                {
                    popup.Hide(instant: false);

                    var textInput = popup.GetComponentInChildren<TMP_InputField>();
                    if (textInput != null && !string.IsNullOrEmpty(textInput.text))
                    {
                        await FireworksManager.Instance.BlueprintManager.SaveAsAsync(textInput.text, _cancellationToken);
                        RefreshBlueprintList(_cancellationToken);
                    }

                    InputManager.Instance.SetContext(InputContext.GameInventory);
                },
                () =>
                {
                    popup.Hide(instant: false);
                    InputManager.Instance.SetContext(InputContext.GameInventory);
                });
            popup.Show(instant: false);
        }

        /// <summary>
        /// Deletes the selected file after confirmation.
        /// </summary>
        public void DeleteSelectedBlueprint()
        {
            if (_selectedBlueprintButton != null)
            {
                var popup = UIPopup.GetPopup(_popupDeleteBlueprint);
                var previousContext = InputManager.Instance.CurrentContext;
                InputManager.Instance.SetContext(InputContext.TextInput);

                popup.Data.SetButtonsCallbacks(
                    () =>
                    {
                        FireworksManager.Instance.BlueprintManager.Delete(_selectedBlueprintButton.Data.FilePath);
                        // Cleared before the refresh because the refresh destroys the row this
                        // field points to.
                        _selectedBlueprintButton = null;
                        RefreshBlueprintList(_cancellationToken);
                        popup.Hide(instant: false);
                        InputManager.Instance.SetContext(previousContext);
                    },
                    () =>
                    {
                        popup.Hide(instant: false);
                        InputManager.Instance.SetContext(previousContext);
                    });
                popup.Show(instant: false);
            }
        }

        /// <summary>
        /// Passes the player transform and destroy-bound token straight through; this class adds no
        /// confirmation or refresh for quick save or load.
        /// </summary>
        public void QuickLoad()
        {
            FireworksManager.Instance.BlueprintManager.QuickLoad(_playerTransform, _cancellationToken);
        }

        public void QuickSave()
        {
            FireworksManager.Instance.BlueprintManager.QuickSave(_cancellationToken);
        }

        public void OpenBlueprintsFolder()
        {
            FireworksManager.Instance.BlueprintManager.OpenBlueprintsFolder();
        }
    }
}
