namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// A restaurant's food.
    /// </summary>
    public enum FoodTypeEnum
    {
        None = 0,
    }
}
