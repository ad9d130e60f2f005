// Stand-in for UnityEngine.UI.Toggle: an on/off state that calls onValueChanged when it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                // Unity also notifies the toggle's group here; this stub has none.
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }
}
