// Stand-in for TMPro.TextAlignmentOptions (TextMeshPro): plain replacement, the alignments the scripts set.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0,
        MidlineLeft = 1,
        MidlineRight = 2
    }
}
