// Stand-in for UnityEngine.UI.HorizontalLayoutGroup: a layout group that lays nothing out.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : LayoutGroup
    {
    }
}
