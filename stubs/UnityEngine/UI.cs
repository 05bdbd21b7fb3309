// Stand-in for Unity UI (uGUI): graphics, buttons, sliders, toggles, scroll rects and layout groups as state with change events.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get => _minValue; set { _minValue = value; Set(_value); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value); } }
        public float value { get => _value; set => Set(value); }
        private void Set(float input)
        {
            var v = Mathf.Clamp(input, _minValue, _maxValue);
            // As in Unity, a value that clamps to the current one raises no event, so narrowing
            // maxValue below the value fires one change, but setting the same value twice fires
            // none.
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool _isOn = true;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => _isOn; set => Set(value, true); }
        private void Set(bool value, bool notify)
        {
            if (value == _isOn) return;
            _isOn = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        /// <summary>
        /// Plain stored values here, where Unity derives them from the content and viewport bounds
        /// and moves the content when they are set.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
    }

    public abstract class LayoutGroup : MonoBehaviour { }

    public class GridLayoutGroup : LayoutGroup { }
}
