// Stand-in for UnityEngine.CanvasRenderer (Unity UI): plain replacement, keeps the tint that Graphic's
// cross-fades set on it. Nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;

        public CanvasRenderer()
        {
        }

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public float GetAlpha()
        {
            return m_Color.a;
        }

        public void SetAlpha(float alpha)
        {
            m_Color.a = alpha;
        }
    }
}
