// Stand-in for UnityEngine.UI.ScrollRect: keeps its horizontal scroll position and scrollbar.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        private float m_HorizontalNormalizedPosition;

        /// <summary>
        /// A placeholder scroll view (one the scene would have made) has the scrollbar the scene
        /// would have wired: a blank one on a child, made when first asked for.
        /// </summary>
        public Scrollbar horizontalScrollbar
        {
            get
            {
                if (m_HorizontalScrollbar is null && !isDestroyed && gameObject.isPlaceholder)
                {
                    GameObject bar = new GameObject("horizontalScrollbar");
                    bar.transform.SetParent(transform, false);
                    m_HorizontalScrollbar = bar.AddComponent<Scrollbar>();
                    m_HorizontalScrollbar.value = m_HorizontalNormalizedPosition;
                }
                return m_HorizontalScrollbar;
            }
            set { m_HorizontalScrollbar = value; }
        }

        /// <summary>
        /// 0 is the left end, 1 the right end; the horizontal scrollbar follows.
        /// </summary>
        public float horizontalNormalizedPosition
        {
            get { return m_HorizontalNormalizedPosition; }
            set
            {
                m_HorizontalNormalizedPosition = value;
                if (horizontalScrollbar != null)
                {
                    horizontalScrollbar.value = value;
                }
            }
        }
    }
}
