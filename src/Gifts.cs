/// <summary>
/// The content of a gift entry, as GiftType numbers it: 0 is a card pack (no currency to claim),
/// 1 tickets, 2 coins.
/// </summary>
public enum Gifts
{
    notYetClaimed = 0,
    tickets = 1,
    coins = 2
}
