/*
 * Represents one row of the blueprint list. The row holds an immutable snapshot of a blueprint
 * file's metadata and shows it in its text fields. Populate stores the data and fills the label
 * and texts. Select highlights the row and then raises OnSelected, which the owning list uses to
 * deselect the others. Deselect clears the highlight without raising any event.
 */
using Doozy.Engine.UI;
using System;
using System.IO;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI.Inventory
{
    public class BlueprintListItemButton : MonoBehaviour
    {
        /// <summary>
        /// Immutable metadata for one blueprint file; the name parts are recomputed from FilePath
        /// on each access. For example, FilePath "Saves/Show.bp" gives FileName "Show.bp", and both
        /// FileNameWithoutExtension and Title give "Show".
        /// </summary>
        public struct BlueprintButtonData
        {
            public BlueprintButtonData(string filePath,
                                       string description,
                                       string author,
                                       DateTimeOffset modifiedUtc,
                                       string gameVersion,
                                       string map)
            {
                FilePath = filePath;
                Description = description;
                Author = author;
                ModifiedUtc = modifiedUtc;
                GameVersion = gameVersion;
                Map = map;
            }

            public string FilePath { get; }
            public string FileName => Path.GetFileName(FilePath);
            public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FilePath);
            public string Title => FileNameWithoutExtension;
            public string Description { get; }
            public string Author { get; }
            public DateTimeOffset ModifiedUtc { get; }
            public string GameVersion { get; }
            public string Map { get; }
        }

        [Header("Common")]
        [SerializeField] private GameObject _highlightUI;
        [SerializeField] private UIButton _button;

        [Header("UI Elements")]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _authorText;
        [SerializeField] private TMP_Text _lastUpdatedText;
        [SerializeField] private TMP_Text _gameVersionText;
        [SerializeField] private TMP_Text _mapText;

        /// <summary>
        /// Assigned by the owning list and invoked by Select after the highlight has been turned
        /// on.
        /// </summary>
        public Action OnSelected;
        /// <summary>
        /// Holds the default struct, with all strings null, until Populate is called.
        /// </summary>
        public BlueprintButtonData Data { get; private set; }

        private void Awake()
        {
            if (_button == null)
            {
                Debug.LogError("Missing UIButton", this);
            }

            if (_highlightUI == null)
            {
                Debug.LogError("Missing Highlight UI gameobject", this);
            }
        }

        /// <summary>
        /// Must be called once after instantiation; both the button label and the title show the
        /// file name without its extension.
        /// </summary>
        public void Populate(BlueprintButtonData blueprintData)
        {
            Data = blueprintData;

            _button.SetLabelText(Data.FileNameWithoutExtension);

            _titleText.text = Data.Title;
            _descriptionText.text = Data.Description;
            _authorText.text = Data.Author;
            // Converts the stored offset to the machine's local time and formats it with the "G"
            // pattern, which is short date plus long time in the current culture.
            _lastUpdatedText.text = Data.ModifiedUtc.ToLocalTime().ToString("G");
            _gameVersionText.text = Data.GameVersion;
            _mapText.text = Data.Map;
        }

        /// <summary>
        /// The order matters: the highlight is shown first, and the event fires last so listeners
        /// can deselect the other rows.
        /// </summary>
        public void Select()
        {
            _highlightUI.SetActive(true);
            _button.SelectButton();
            OnSelected?.Invoke();
        }

        /// <summary>
        /// Raises no event, so the owning list can call it on many rows while it handles a single
        /// selection.
        /// </summary>
        public void Deselect()
        {
            _button.DeselectButton();
            _highlightUI.SetActive(false);
        }
    }
}
