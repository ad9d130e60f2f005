// Stand-in for UnityEngine.UI.LayoutRebuilder: nothing is laid out, so a rebuild does nothing.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
