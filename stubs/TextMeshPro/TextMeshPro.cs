// Stand-in for TMPro.TextMeshPro (TextMeshPro): plain replacement, the 3D text component; keeps what
// TMP_Text keeps. Nothing is drawn.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        public TextMeshPro()
        {
        }
    }
}
