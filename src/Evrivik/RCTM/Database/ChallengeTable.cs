using System;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Database
{
	/// <summary>
	/// A row of the Challenges table: the coaster to build, the bounds its measures must meet (a
	/// bound of 0 or less is not set), up to three special inserts it must carry, and the reward.
	/// </summary>
	[Serializable]
	public class ChallengeTable
	{
		public string identificationName = string.Empty;
		public CoasterTypeEnum coasterType;
		public string locId = string.Empty;
		public string imageId = string.Empty;

		public int minInversionCount;
		public int maxInversionCount;
		public int minDropCount;
		public int maxDropCount;
		public float minAirTimeCount;
		public float maxAirTimeCount;
		public float minSpeed;
		public float maxSpeed;
		public float minAverageSpeed;
		public float maxAverageSpeed;
		public float minHeight;
		public float maxHeight;
		public float minAverageHeight;
		public float maxAverageHeight;
		public float minBank;
		public float maxBank;
		public float minAverageBank;
		public float maxAverageBank;
		public float minLength;
		public float maxLength;
		public float minDuration;
		public float maxDuration;
		public int minE;
		public int maxE;
		public int minI;
		public int maxI;
		public int minN;
		public int maxN;
		public int minInsertCount;
		public int maxInsertCount;
		public bool stationModifier;
		public bool trainModifier;
		public string[] requiredSpecialId = new string[ChallengeTable.REQUIRED_SPECIAL_COUNT];
		public int[] requiredSpecialAmount = new int[ChallengeTable.REQUIRED_SPECIAL_COUNT];

		public int rewardXp;
		public int coins;
		public int tickets;
		public string cardPack = string.Empty;

		public const int REQUIRED_SPECIAL_COUNT = 3;
	}
}
