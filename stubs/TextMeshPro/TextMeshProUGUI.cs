// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro): plain replacement, the UI text component; keeps what
// TMP_Text keeps. Nothing is drawn.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
        public TextMeshProUGUI()
        {
        }
    }
}
