// Stand-in for UnityEngine.UI.LayoutElement: keeps the layout settings it would give a layout group.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;

        public bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { m_IgnoreLayout = value; }
        }

        public float minWidth
        {
            get { return m_MinWidth; }
            set { m_MinWidth = value; }
        }
    }
}
