namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// A coaster's family. None (0) and Undefined both mean no coaster type.
    /// </summary>
    public enum CoasterTypeEnum
    {
        None = 0,
        Undefined = None,
        Wooden,
        Metallic,
        Hyper,
        Winged,
        Inverted,
        Dive,
        Accelerator,
        Color,
    }
}
