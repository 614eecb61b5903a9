// Stand-in for UnityEngine.UI.LayoutRebuilder (Unity UI): plain replacement. There is no layout here, so a
// rebuild changes nothing.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
