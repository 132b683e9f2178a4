// Stand-in for TextMeshPro's TMPro.TMP_InputField: the text it holds. No keyboard or caret, nothing drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField]
        protected string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        // No keyboard edit session exists in the stand-in, so there is nothing to end.
        public void DeactivateInputField()
        {
        }
    }
}
