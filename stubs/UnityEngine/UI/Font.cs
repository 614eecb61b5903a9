// Stand-in for UnityEngine.Font (Unity engine): plain replacement, a blank font asset (placeholder art).
namespace UnityEngine
{
    public class Font : Object
    {
        public Font()
        {
        }
    }
}
