// Stand-in for UnityEngine.UI.LayoutGroup: keeps its padding and child alignment; lays nothing out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset(0, 0, 0, 0);
        [SerializeField] private TextAnchor m_ChildAlignment;

        public RectOffset padding
        {
            get { return m_Padding; }
            // Unity marks the layout for rebuild here; this stub only stores it.
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }
    }
}
