// Stand-in for UnityEngine.UI.Text (Unity UI): plain replacement, keeps its text, font and size. No layout:
// preferredWidth is an estimate (visible characters, rich-text tags left out, times half the font size).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        public Text()
        {
        }

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public virtual float preferredWidth
        {
            get { return TextEstimate.VisibleLength(m_Text) * m_FontSize * 0.5f; }
        }
    }

    // Shared by the text stand-ins: the number of characters that would show, rich-text tags left out.
    internal static class TextEstimate
    {
        public static int VisibleLength(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            int count = 0;
            int longest = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        i = close;
                        continue;
                    }
                }
                if (c == '\n')
                {
                    longest = System.Math.Max(longest, count);
                    count = 0;
                    continue;
                }
                count++;
            }
            return System.Math.Max(longest, count);
        }
    }
}
