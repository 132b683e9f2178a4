// Stand-in for Unity's UnityEngine.UI.Text (UI package): keeps its text and settings; preferred sizes are estimated from the character count and font size.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        // Estimate of an average glyph: half the font size wide, a line 1.15 font sizes high.
        private const float GlyphWidth = 0.5f;
        private const float LineHeight = 1.15f;

        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private int m_FontSize = 14;
        [SerializeField]
        private FontStyle m_FontStyle;
        [SerializeField]
        private TextAnchor m_Alignment;
        /// <summary>
        /// Best fit is only stored; Unity shrinks the text to fit its box, down from
        /// resizeTextMaxSize, and the preferred sizes here ignore it.
        /// </summary>
        [SerializeField]
        private bool m_BestFit;
        [SerializeField]
        private int m_MaxSize = 40;
        [SerializeField]
        private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; }
        }

        public virtual float preferredWidth
        {
            get
            {
                float width = 0f;
                foreach (string line in m_Text.Split('\n'))
                {
                    width = Mathf.Max(width, line.Length * GlyphWidth * m_FontSize);
                }
                return width;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0)
                {
                    return 0f;
                }
                RectTransform rt = rectTransform;
                float boxWidth = rt != null ? rt.rect.width : 0f;
                int lines = 0;
                foreach (string line in m_Text.Split('\n'))
                {
                    float width = line.Length * GlyphWidth * m_FontSize;
                    bool wraps = m_HorizontalOverflow == HorizontalWrapMode.Wrap && boxWidth > 0f;
                    lines += wraps ? Math.Max(1, (int)Math.Ceiling(width / boxWidth)) : 1;
                }
                return lines * m_FontSize * LineHeight;
            }
        }
    }
}
