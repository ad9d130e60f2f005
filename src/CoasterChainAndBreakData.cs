/*
 * Adds a per-level durability table. Durability reads it by a 1-based level clamped to the array,
 * and returns false with 0 when the array is null or empty.
 */
using UnityEngine;

[System.Serializable]
public class CoasterChainAndBreakData : BaseCoasterPartData
{
	public int[] durability;
	
	public bool Durability(int level, out int result)
	{
		if (durability == null) {
			result = 0;
			return false;
		}
		
		if (durability.Length == 0) {
			result = 0;
			return false;
		}
		
		int finalIndex = System.Math.Max(0, 
			System.Math.Min(level-1, durability.Length-1));
		
		result = durability[finalIndex];
		return true;
	}
}
