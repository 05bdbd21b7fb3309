// Stand-in for Doozy UI's views, buttons and progressor: plain visibility, selection, click and progress state.
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Doozy.Engine.UI
{
    public class UIView : MonoBehaviour
    {
        public bool IsVisible { get; private set; } = true;

        public void Show(bool instant = false)
        {
            gameObject.SetActive(true);
            IsVisible = true;
        }

        public void Hide(bool instant = false)
        {
            IsVisible = false;
        }
    }

    public class UIButton : MonoBehaviour
    {
        private static UIButton s_selected;

        public TMP_Text TextMeshProLabel;
        public UnityEvent OnClick = new UnityEvent();

        static UIButton()
        {
            UnityEngine.Engine.Resetting += () => s_selected = null;
        }


        public void SelectButton()
        {
            s_selected = this;
        }

        public void DeselectButton()
        {
            if (s_selected == this)
            {
                s_selected = null;
            }
        }

        public void SetLabelText(string text)
        {
            if (TextMeshProLabel != null)
            {
                TextMeshProLabel.text = text;
            }
        }

        public void ExecuteClick()
        {
            OnClick.Invoke();
        }
    }
}

namespace Doozy.Engine.Progress
{
    public class Progressor : MonoBehaviour
    {
        public float MinValue;
        public float MaxValue = 1f;

        public float Progress { get; private set; }
        public float Value => Mathf.Lerp(MinValue, MaxValue, Progress);

        public void SetProgress(float progress)
        {
            Progress = Mathf.Clamp01(progress);
        }
    }
}
