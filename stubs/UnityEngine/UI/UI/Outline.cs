// Stand-in for UnityEngine.UI.Outline: a text or image outline effect that draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Outline : UIBehaviour
    {
    }
}
