/// <summary>
/// A row of the ParkExpansion table: a land plot that can be bought, as the block rectangle it
/// covers (inclusive corners), the player level it needs and its price in coins.
/// </summary>
[System.Serializable]
public class ParkExpansionData
{
    public int parkExpansionID;
    public int pLevelRequired;
    public int cost;
    public int bottomLeftXIndex;
    public int bottomLeftYIndex;
    public int topRightXIndex;
    public int topRightYIndex;
}
