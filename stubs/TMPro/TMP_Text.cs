// Stand-in for TextMesh Pro (TMPro): text value holders; the rendered size is estimated from the text and font size; an input field sends a text change to onValueChanged (onEndEdit is the user's, raised by a host).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36f;
        /// <summary>Left, top, right, bottom padding (x, y, z, w).</summary>
        public Vector4 margin;
        float _width, _height;

        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        /// <summary>Width of the longest line and height of all lines as of the last mesh update (a glyph is taken as half the font size wide, a line as 1.2 of it high).</summary>
        public float renderedWidth => _width;
        public float renderedHeight => _height;

        /// <summary>Lays out the current text now, as TMP does before the frame is drawn.</summary>
        public void ForceMeshUpdate()
        {
            var lines = string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Mathf.Max(longest, l.Length);
            _width = longest * fontSize * 0.5f;
            _height = lines.Length * fontSize * 1.2f;
        }

        protected virtual void LateUpdate() { ForceMeshUpdate(); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public TMP_Text textComponent;
        /// <summary>0 means no limit; a longer text is cut to the limit.</summary>
        public int characterLimit;
        string _text = "";
        public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public OnChangeEvent onEndEdit = new OnChangeEvent();

        /// <summary>A change is sent to onValueChanged.</summary>
        public string text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? ""; if (characterLimit > 0 && _text.Length > characterLimit) _text = _text.Substring(0, characterLimit);
                if (_text != old) onValueChanged.Invoke(_text);
            }
        }

        /// <summary>Shows the current text in the label now.</summary>
        public void ForceLabelUpdate()
        {
            if (textComponent != null) { textComponent.text = _text; textComponent.ForceMeshUpdate(); }
        }
    }
}
