// Stand-in for UnityEngine.UI.VerticalLayoutGroup: a layout group that lays nothing out.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : LayoutGroup
    {
    }
}
