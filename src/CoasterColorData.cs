/*
 * Card data for a coaster color, carrying a color code string.
 */
using UnityEngine;

[System.Serializable]
public class CoasterColorData : BaseCardData
{
	public string colorCode;
}
