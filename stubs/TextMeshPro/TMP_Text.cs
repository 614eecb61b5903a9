// Stand-in for TMPro.TMP_Text (TextMeshPro): plain replacement, the base of TextMeshPro and
// TextMeshProUGUI. Keeps its text, font, size and alignment. No layout: preferredWidth is an estimate
// (visible characters, rich-text tags left out, times half the font size). Nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        [SerializeField]
        protected TMP_FontAsset m_fontAsset;

        [SerializeField]
        protected float m_fontSize = 36f;

        [SerializeField]
        protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public float preferredWidth
        {
            get { return TextEstimate.VisibleLength(m_text) * m_fontSize * 0.5f; }
        }
    }
}
