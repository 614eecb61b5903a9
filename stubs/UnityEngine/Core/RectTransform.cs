// Stand-in for UnityEngine.RectTransform (Unity engine): plain replacement. Keeps anchors, pivot,
// anchoredPosition and sizeDelta and reports the rect they give; no layout is run.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            var rt = other as RectTransform;
            if (rt != null)
            {
                m_AnchorMin = rt.m_AnchorMin;
                m_AnchorMax = rt.m_AnchorMax;
                m_SizeDelta = rt.m_SizeDelta;
                m_Pivot = rt.m_Pivot;
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        /// <summary>
        /// This is read straight from localPosition. In Unity the two differ by the anchor
        /// reference point whenever the anchors do not sit at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        // Size of the parent rect (a root rect counts as its own sizeDelta).
        Vector2 ParentSize()
        {
            var p = m_Parent as RectTransform;
            if (p == null)
                return new Vector2(0f, 0f);
            Rect r = p.rect;
            return new Vector2(r.width, r.height);
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize();
                float w = (m_AnchorMax.x - m_AnchorMin.x) * ps.x + m_SizeDelta.x;
                float h = (m_AnchorMax.y - m_AnchorMin.y) * ps.y + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize();
            if (axis == Axis.Horizontal)
                m_SizeDelta = new Vector2(size - (m_AnchorMax.x - m_AnchorMin.x) * ps.x, m_SizeDelta.y);
            else
                m_SizeDelta = new Vector2(m_SizeDelta.x, size - (m_AnchorMax.y - m_AnchorMin.y) * ps.y);
        }
    }
}
