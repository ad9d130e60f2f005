using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// A row of the CardRarityUnlockLevel table: the player level from which cards of a rarity can
    /// be drawn.
    /// </summary>
    [System.Serializable]
    public class CardRarityUnlockLevel
    {
        public CardRarityEnum cardRarity;
        public int levelUnlock;
    }
}
