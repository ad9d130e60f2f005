/*
 * Divides a satisfaction value by 100, asks SimulationParameters for an overall satisfaction index
 * and shows the sprite at that index from the serialized list.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PeepHappinessIcon : MonoBehaviour
{
	[SerializeField]
	private Sprite[] listOfHappinessIcons;

	private Image happinessIcon;

	protected void Awake()
	{
		happinessIcon = base.gameObject.GetComponent<Image>();
	}

	public void SetHappinessIcon(float peepSatisfactionValue)
	{
		int peepOverallSatisfactionIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(peepSatisfactionValue / 100f);
		// Negative or too-large indices leave the current sprite in place.
		if (peepOverallSatisfactionIndex >= 0 && peepOverallSatisfactionIndex < listOfHappinessIcons.Length)
		{
			happinessIcon.sprite = listOfHappinessIcons[peepOverallSatisfactionIndex];
		}
	}
}
