// Stand-in for UnityEngine.Sprite (Unity engine): plain replacement. A sprite keeps its texture and
// rectangle; the parameterless constructor gives the blank placeholder Resources.Load hands out.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            var s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            return s;
        }
    }
}
