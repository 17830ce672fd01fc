// Stand-in for UIWidgets' Combobox and Switch: a string list with an input field showing the pick (then sent to OnSelect), and an on/off switch with its event.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
    public class Combobox : MonoBehaviour
    {
        public ListView ListView;
        public ListView.ListViewEvent OnSelect = new ListView.ListViewEvent();
        InputField input;

        /// <summary>The input field on the combobox's object shows the entry picked in its list; then OnSelect is told.</summary>
        protected virtual void Awake()
        {
            input = GetComponent<InputField>();
            if (input == null) input = gameObject.AddComponent<InputField>();
            ListView.OnSelectString.AddListener((index, text) => { input.text = text; OnSelect.Invoke(index, text); });
        }
    }

    public class Switch : MonoBehaviour
    {
        public class SwitchEvent : UnityEvent<bool> { }
        public SwitchEvent OnValueChanged = new SwitchEvent();
        bool isOn;

        /// <summary>A change is sent to OnValueChanged.</summary>
        public bool IsOn { get => isOn; set { if (isOn == value) return; isOn = value; OnValueChanged.Invoke(value); } }
    }
}
