/*
 * Carries the data of one mission event. When it is passed as the only data argument of
 * EventSystem.Dispatch, observers receive this object itself. The short constructor chains to the
 * full one.
 */
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// The data of a MissionEnum.Mission event: what the player did, to what, and how much,
    /// with what is known of the card involved.
    /// </summary>
    public class MissionActionGoal
    {
        public MissionActionEnum missionAction;
        public MissionGoalEnum missionGoal;
        public int amount;
        public string id;
        public CardTypeEnum cardType;
        public string mainFilter;
        public string filter;
        public CardRarityEnum cardRarity;
        public FoodTypeEnum foodType;
        public UtilityTypeEnum utilityType;
        public CoasterTypeEnum coasterType;

        /// <summary>
        /// For actions with no particular card, such as Spend with Coins and an amount of 100. This
        /// sets id and both filters to empty strings rather than null, and every card, food,
        /// utility and coaster enum to None.
        /// </summary>
        public MissionActionGoal(MissionActionEnum missionAction, MissionGoalEnum missionGoal, int amount)
            : this(missionAction, missionGoal, amount, string.Empty, CardTypeEnum.None, string.Empty, string.Empty, CardRarityEnum.None, FoodTypeEnum.None, UtilityTypeEnum.None, CoasterTypeEnum.None)
        {
        }

        /// <summary>
        /// Copies each argument as given with no checks, so null strings or negative amounts pass
        /// through unchanged.
        /// </summary>
        public MissionActionGoal(MissionActionEnum missionAction, MissionGoalEnum missionGoal, int amount, string id, CardTypeEnum cardType, string mainFilter, string filter, CardRarityEnum cardRarity, FoodTypeEnum foodType, UtilityTypeEnum utilityType, CoasterTypeEnum coasterType)
        {
            this.missionAction = missionAction;
            this.missionGoal = missionGoal;
            this.amount = amount;
            this.id = id;
            this.cardType = cardType;
            this.mainFilter = mainFilter;
            this.filter = filter;
            this.cardRarity = cardRarity;
            this.foodType = foodType;
            this.utilityType = utilityType;
            this.coasterType = coasterType;
        }
    }
}
