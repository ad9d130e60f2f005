/*
 * Each frame while the bubble is active, copies the current park's kid, teen and adult counts from
 * its peep spawner into three text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumberPeepsUIBubble : BasicUIBubble
{
	[SerializeField]
	private Text kidsAmountValue;

	[SerializeField]
	private Text teensAmountValue;

	[SerializeField]
	private Text adultsAmountValue;

	public void Update()
	{
		// With no current park or spawner, the texts keep whatever they last showed.
		if (bubble.gameObject.activeSelf && ParkManager.currentPark != null && ParkManager.currentPark.PeepSpawner != null)
		{
			kidsAmountValue.text = ParkManager.currentPark.PeepSpawner.GetAmountOfKidsInPark().ToString();
			teensAmountValue.text = ParkManager.currentPark.PeepSpawner.GetAmountOfTeensInPark().ToString();
			adultsAmountValue.text = ParkManager.currentPark.PeepSpawner.GetAmountOfAdultsInPark().ToString();
		}
	}
}
