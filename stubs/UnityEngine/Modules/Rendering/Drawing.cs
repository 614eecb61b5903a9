// Stand-ins for UnityEngine.GUI, Gizmos and Graphics (Unity engine): plain replacements. There is no
// screen: immediate-mode GUI draws nothing and no button is ever clicked, gizmos keep their colour,
// and Blit copies nothing.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Box(Rect position, string text)
        {
        }

        /// <summary>Nothing is shown, so nothing is clicked.</summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
