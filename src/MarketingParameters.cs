using System;

/// <summary>
/// The MarketingParameters table's one row: the player level the marketing campaigns open at.
/// </summary>
[Serializable]
public class MarketingParameters
{
	public int levelToUnlockMarketing = 1;
}
