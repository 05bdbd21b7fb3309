// Stand-in for Doozy UI's popups: popup prefabs registered by name, their labels, images and button callbacks, a show queue.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Doozy.Engine.UI
{
    public static class UIPopupDatabase
    {
        private static readonly Dictionary<string, GameObject> s_popups = new Dictionary<string, GameObject>();

        static UIPopupDatabase()
        {
            UnityEngine.Engine.Resetting += () => s_popups.Clear();
        }

        public static void Add(string popupName, GameObject prefab)
        {
            s_popups[popupName] = prefab;
        }

        public static GameObject Get(string popupName)
        {
            return popupName != null && s_popups.TryGetValue(popupName, out var prefab) ? prefab : null;
        }
    }

    [Serializable]
    public class UIPopupContentReferences
    {
        public List<GameObject> Labels = new List<GameObject>();
        public List<Image> Images = new List<Image>();
        public List<UIButton> Buttons = new List<UIButton>();

        public void SetLabelsTexts(params string[] labels)
        {
            for (int i = 0; i < labels.Length && i < Labels.Count; i++)
            {
                var label = Labels[i] != null ? Labels[i].GetComponent<TMP_Text>() : null;
                if (label != null)
                {
                    label.text = labels[i];
                }
            }
        }

        public void SetImagesSprites(params Sprite[] sprites)
        {
            for (int i = 0; i < sprites.Length && i < Images.Count; i++)
            {
                if (Images[i] != null)
                {
                    Images[i].sprite = sprites[i];
                }
            }
        }

        public void SetButtonsCallbacks(params UnityAction[] callbacks)
        {
            for (int i = 0; i < callbacks.Length && i < Buttons.Count; i++)
            {
                if (Buttons[i] != null)
                {
                    Buttons[i].OnClick.RemoveAllListeners();
                    Buttons[i].OnClick.AddListener(callbacks[i]);
                }
            }
        }
    }

    public class UIPopup : MonoBehaviour
    {
        public string PopupName;
        public bool AddToPopupQueue;
        public UIPopupContentReferences Data = new UIPopupContentReferences();

        public bool IsVisible { get; private set; }

        public static UIPopup GetPopup(string popupName)
        {
            var prefab = UIPopupDatabase.Get(popupName);
            var popup = prefab != null ? prefab.GetComponent<UIPopup>() : null;
            if (popup == null)
            {
                Debug.LogError($"UIPopup.GetPopup - no popup named '{popupName}' was found in the popup database");
                return null;
            }
            var clone = Instantiate(popup);
            clone.PopupName = popupName;
            return clone;
        }

        public void Show(bool instant = false)
        {
            gameObject.SetActive(true);
            IsVisible = true;
        }

        public void Hide(bool instant = false)
        {
            if (!IsVisible)
            {
                return;
            }
            IsVisible = false;
            Destroy(gameObject);
            UIPopupManager.OnPopupHidden(this);
        }
    }

    public static class UIPopupManager
    {
        private static readonly List<UIPopup> s_queue = new List<UIPopup>();

        static UIPopupManager()
        {
            UnityEngine.Engine.Resetting += () => s_queue.Clear();
        }


        public static UIPopup GetPopup(string popupName)
        {
            return UIPopup.GetPopup(popupName);
        }

        public static void ShowPopup(UIPopup popup, bool addToPopupQueue, bool instantAction)
        {
            if (popup == null)
            {
                return;
            }
            if (!addToPopupQueue)
            {
                popup.Show(instantAction);
                return;
            }
            s_queue.Add(popup);
            if (s_queue.Count == 1)
            {
                popup.Show(instantAction);
            }
        }

        internal static void OnPopupHidden(UIPopup popup)
        {
            if (s_queue.Count == 0 || s_queue[0] != popup)
            {
                s_queue.Remove(popup);
                return;
            }
            s_queue.RemoveAt(0);
            s_queue.RemoveAll(p => p == null);
            if (s_queue.Count > 0)
            {
                s_queue[0].Show();
            }
        }
    }
}
