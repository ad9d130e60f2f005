// Stand-in for UnityEngine.Canvas: the root of a UI tree; keeps its scale factor.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }
    }
}
