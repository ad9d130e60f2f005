using UnityEngine;

/// <summary>
/// While enabled, makes its object hop up and down to draw the eye; it settles back in place
/// when disabled.
/// </summary>
public class JumpingFeedback : MonoBehaviour
{
    [SerializeField]
    private float height = 10f;

    [SerializeField]
    private float speed = 2f;

    private Vector3 restPosition;
    private float startTime;

    private void OnEnable()
    {
        restPosition = transform.localPosition;
        startTime = Time.time;
    }

    private void Update()
    {
        float phase = Mathf.PingPong((Time.time - startTime) * speed * 2f, 1f);
        transform.localPosition = restPosition + Vector3.up * height * phase;
    }

    private void OnDisable()
    {
        transform.localPosition = restPosition;
    }
}
