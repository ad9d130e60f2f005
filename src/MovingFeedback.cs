/*
 * Oscillates an image about its start-time local position on a cosine wave of amplitude size; if
 * both flags are set, the horizontal write replaces the vertical one.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovingFeedback : MonoBehaviour
{
	public Image image;

	public bool vertically;

	public bool horizontally;

	public float size;

	public float speed;

	private Vector3 iconPos;

	public void Start()
	{
		iconPos = image.transform.localPosition;
	}

	public void Update()
	{
		if (vertically)
		{
			image.transform.localPosition = iconPos + Vector3.up * (size * Mathf.Cos(speed * Time.time));
		}
		if (horizontally)
		{
			image.transform.localPosition = iconPos + Vector3.right * (size * Mathf.Cos(speed * Time.time));
		}
	}
}
