// Stand-in for UnityEngine.UI.Scrollbar: keeps its value and handle size, both within 0..1.
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;

        public float value
        {
            get { return m_Value; }
            // Unity also calls onValueChanged on a change; this stub calls nothing.
            set { m_Value = Clamp01(value); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Clamp01(value); }
        }

        private static float Clamp01(float v)
        {
            return v < 0f ? 0f : (v > 1f ? 1f : v);
        }
    }
}
