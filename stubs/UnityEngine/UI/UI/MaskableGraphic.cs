// Stand-in for UnityEngine.UI.MaskableGraphic: the base of Text and Image.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
