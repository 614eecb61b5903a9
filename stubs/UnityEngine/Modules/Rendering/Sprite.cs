// Stand-in for UnityEngine.Sprite (Unity engine): plain replacement. A sprite keeps its texture and
// rectangle; the parameterless constructor gives the blank placeholder Resources.Load hands out, with a
// blank texture.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Sprite()
        {
            texture = new Texture2D();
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
