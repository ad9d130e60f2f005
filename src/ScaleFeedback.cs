/*
 * Pulses an image's scale between scale and 1 with a time ping-pong, pinning it each frame to the
 * local position captured at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleFeedback : MonoBehaviour
{
	public Image image;

	private Vector3 iconPos;

	public float speed;

	public float scale;

	public void Start()
	{
		iconPos = image.transform.localPosition;
	}

	public void Update()
	{
		image.transform.localPosition = iconPos;
		image.transform.localScale = Vector3.Lerp(scale * Vector3.one, Vector3.one, Mathf.PingPong(speed * Time.time, 1f));
	}
}
