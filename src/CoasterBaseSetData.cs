/*
 * Holds per-level integer tables for a coaster base set and reads one value per level. Each getter
 * returns false with 0 when its array is null or empty; otherwise it returns true with the entry
 * for the clamped level.
 */
using UnityEngine;

[System.Serializable]
public class CoasterBaseSetData : BaseCoasterPartData
{
	public int[] excitement;
	public int[] intensity;
	public int[] nausea;
	public int[] lengthBonus;
	
	public bool Excitement(int level, out int result)
	{
		if (excitement == null) {
			result = 0;
			return false;
		}
		
		if (excitement.Length == 0) {
			result = 0;
			return false;
		}
		
		// Levels start at 1, so level 1 reads index 0. Level 0 or below also reads index 0, and a
		// level past the end reads the last entry; for example, level 5 with three entries reads
		// index 2.
		int finalIndex = System.Math.Max(0, 
			System.Math.Min(level-1, excitement.Length-1));
		
		result = excitement[finalIndex];
		return true;
	}
	
	public bool Intensity(int level, out int result)
	{
		if (intensity == null) {
			result = 0;
			return false;
		}
		
		if (intensity.Length == 0) {
			result = 0;
			return false;
		}
		
		int finalIndex = System.Math.Max(0, 
			System.Math.Min(level-1, intensity.Length-1));
		
		result = intensity[finalIndex];
		return true;
	}
	
	public bool Nausea(int level, out int result)
	{
		if (nausea == null) {
			result = 0;
			return false;
		}
		
		if (nausea.Length == 0) {
			result = 0;
			return false;
		}
		
		int finalIndex = System.Math.Max(0, 
			System.Math.Min(level-1, nausea.Length-1));
		
		result = nausea[finalIndex];
		return true;
	}
	
	public bool LengthBonus(int level, out int result)
	{
		if (lengthBonus == null) {
			result = 0;
			return false;
		}
		
		if (lengthBonus.Length == 0) {
			result = 0;
			return false;
		}
		
		int finalIndex = System.Math.Max(0, 
			System.Math.Min(level-1, lengthBonus.Length-1));
		
		result = lengthBonus[finalIndex];
		return true;
	}
}
