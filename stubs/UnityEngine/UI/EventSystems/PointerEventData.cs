// Stand-in for UnityEngine.EventSystems.PointerEventData: a pointer's screen position for a UI raycast.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }
}
