// Stand-in for UnityEngine.Bounds: an axis-aligned box given by its centre and size.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return m_Center; }
        }

        // The full size of the box (twice its extents).
        public Vector3 size
        {
            get { return m_Extents * 2f; }
        }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
        }
    }
}
