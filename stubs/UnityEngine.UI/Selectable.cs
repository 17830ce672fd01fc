// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, InputField, Slider, Dropdown): value holders with their events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click reaches the listeners only on an active, interactable button.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string _text = "";

        /// <summary>A change is sent to onValueChanged.</summary>
        public string text
        {
            get => _text;
            set { var old = _text; _text = value ?? ""; if (_text != old) onValueChanged.Invoke(_text); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        float _value;

        /// <summary>Clamped to minValue..maxValue; a change is sent to onValueChanged.</summary>
        public float value
        {
            get => _value;
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == _value) return; _value = v; onValueChanged.Invoke(v); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();
        int _value;

        /// <summary>Picks an option: the caption shows its text; a change is sent to onValueChanged.</summary>
        public int value
        {
            get => _value;
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                bool changed = v != _value;
                _value = v;
                RefreshShownValue();
                if (changed) onValueChanged.Invoke(v);
            }
        }

        /// <summary>The caption shows the selected option's text; called on Start, so it shows from the start.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null && options.Count > 0) captionText.text = options[_value].text;
        }

        void Start() => RefreshShownValue();
    }
}
