// Stand-in for TMPro.TMP_FontAsset (TextMeshPro): plain replacement, a blank font asset (placeholder art).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public TMP_FontAsset()
        {
        }
    }
}
