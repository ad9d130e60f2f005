// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's UI event system. Nothing is laid
// out, so its raycast reports the UI object the host says the finger is on.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;

        /// <summary>
        /// The scene's EventSystem. One is made when the scene has none.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null || !s_Current.isActiveAndEnabled)
                {
                    s_Current = Object.FindObjectOfType<EventSystem>();
                    if (s_Current == null)
                    {
                        s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                    }
                }
                return s_Current;
            }
        }

        /// <summary>
        /// Clears the list, then adds the UI object under the finger: the host's pointer target,
        /// while a touch is down (or ends this frame) and the target is active. Nothing otherwise.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GameObject target = EngineHost.pointerTarget;
            if (target != null && target.activeInHierarchy && Input.touchCount > 0)
            {
                raycastResults.Add(new RaycastResult { gameObject = target });
            }
        }
    }
}
