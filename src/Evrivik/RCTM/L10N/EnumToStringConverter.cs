using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.L10N
{
    /// <summary>
    /// Display names of card rarities, card types and coaster types, read from the string table
    /// under keys made from the value's name (card_rarity__epic, card_type__flatride,
    /// coaster_type__wooden).
    /// </summary>
    public static class EnumToStringConverter
    {
        public static string GetStringValueForCardRarity(CardRarityEnum rarity)
        {
            return Localization.Instance.GetLocalizedString("card_rarity__" + rarity.ToString().ToLowerInvariant());
        }

        public static string GetPluralStringValueForCardRarity(CardRarityEnum rarity)
        {
            return Localization.Instance.GetLocalizedString("card_rarity__" + rarity.ToString().ToLowerInvariant() + "__plural");
        }

        public static string GetStringValueForCardType(CardTypeEnum cardType)
        {
            return Localization.Instance.GetLocalizedString("card_type__" + cardType.ToString().ToLowerInvariant());
        }

        public static string GetStringValueForCoasterType(CoasterTypeEnum coasterType)
        {
            return Localization.Instance.GetLocalizedString("coaster_type__" + coasterType.ToString().ToLowerInvariant());
        }
    }
}
