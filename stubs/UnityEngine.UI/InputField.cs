// Stand-in for Unity's UnityEngine.UI.InputField (UI package): text with line-type, content-type and length rules, change and end-edit events, focus through selection; no keyboard.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public enum ContentType
        {
            Standard = 0,
            IntegerNumber = 2,
            Password = 7,
            Pin = 8
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected Text m_TextComponent;
        [SerializeField]
        protected Graphic m_Placeholder;
        [SerializeField]
        private ContentType m_ContentType;
        [SerializeField]
        private LineType m_LineType;
        [SerializeField]
        private int m_CharacterLimit;
        [SerializeField]
        protected string m_Text = "";
        [SerializeField]
        private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField]
        private SubmitEvent m_OnDidEndEdit = new SubmitEvent();
        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                if (value != ContentType.Standard)
                {
                    m_LineType = LineType.SingleLine;
                }
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        /// <summary>
        /// Nothing in this stub invokes onSubmit; Unity raises it when the user submits the field
        /// from the keyboard.
        /// </summary>
        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnDidEndEdit; }
            set { m_OnDidEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            string clean = Clean(value ?? "");
            if (clean == m_Text)
            {
                return;
            }
            m_Text = clean;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // Single-line fields drop line breaks and tabs, number fields keep digits (and a leading
        // minus for integers), and the character limit cuts the rest.
        private string Clean(string value)
        {
            if (m_LineType == LineType.SingleLine)
            {
                value = value.Replace("\n", "").Replace("\r", "").Replace("\t", "");
            }
            if (m_ContentType == ContentType.IntegerNumber || m_ContentType == ContentType.Pin)
            {
                StringBuilder digits = new StringBuilder();
                foreach (char c in value)
                {
                    if (char.IsDigit(c) || (c == '-' && digits.Length == 0 && m_ContentType == ContentType.IntegerNumber))
                    {
                        digits.Append(c);
                    }
                }
                value = digits.ToString();
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            return value;
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                bool hidden = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
                m_TextComponent.text = hidden ? new string('*', m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = m_Text.Length == 0;
            }
        }

        /// <summary>
        /// Focus is set at once here. Unity only flags the field to activate on its next update and
        /// refuses a field without a text component or font, so isFocused turns true sooner in this
        /// stub.
        /// </summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                isFocused = true;
            }
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            m_OnDidEndEdit.Invoke(m_Text);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
