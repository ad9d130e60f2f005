// Stand-in for UnityEngine.RectTransform: a Transform with anchors, pivot and size; nothing lays it out.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { m_anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { m_anchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        // The parent's rectangle: the parent RectTransform's, or the screen for a root.
        Rect ParentRect()
        {
            RectTransform p = m_parent as RectTransform;
            if (p is null)
            {
                return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
            }
            return p.rect;
        }

        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            float ax = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
            float ay = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
            return new Vector2(pr.x + ax * pr.width, pr.y + ay * pr.height);
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                float w = pr.width * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float h = pr.height * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }

        /// <summary>
        /// The stub stores only localPosition and derives anchoredPosition from it and the parent's
        /// current rectangle. If the parent is resized, anchoredPosition therefore shifts while
        /// localPosition stays put; Unity does the opposite, keeping anchoredPosition and moving
        /// localPosition.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference();
                return new Vector2(m_localPosition.x - r.x, m_localPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                m_localPosition = new Vector3(value.x + r.x, value.y + r.y, m_localPosition.z);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_sizeDelta.x * m_pivot.x, a.y - m_sizeDelta.y * m_pivot.y);
            }
            set
            {
                Vector2 d = value - offsetMin;
                m_sizeDelta = m_sizeDelta - d;
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + d.x * (1f - m_pivot.x), a.y + d.y * (1f - m_pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_sizeDelta.x * (1f - m_pivot.x), a.y + m_sizeDelta.y * (1f - m_pivot.y));
            }
            set
            {
                Vector2 d = value - offsetMax;
                m_sizeDelta = m_sizeDelta + d;
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + d.x * m_pivot.x, a.y + d.y * m_pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            Rect pr = ParentRect();
            if (axis == Axis.Horizontal)
            {
                m_sizeDelta = new Vector2(size - pr.width * (m_anchorMax.x - m_anchorMin.x), m_sizeDelta.y);
            }
            else
            {
                m_sizeDelta = new Vector2(m_sizeDelta.x, size - pr.height * (m_anchorMax.y - m_anchorMin.y));
            }
        }

        internal override void CopyEngineState(Component source, Func<object, object> remap)
        {
            base.CopyEngineState(source, remap);
            RectTransform s = source as RectTransform;
            if (!(s is null))
            {
                m_anchorMin = s.m_anchorMin;
                m_anchorMax = s.m_anchorMax;
                m_pivot = s.m_pivot;
                m_sizeDelta = s.m_sizeDelta;
            }
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }
    }
}
