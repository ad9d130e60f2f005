using UnityEngine;

/// <summary>
/// Makes a selectable 3D object (a coaster node or piece) pulse towards the highlight colour
/// while it is highlighted, and puts its colour back when the highlight stops.
/// </summary>
public class FlashingAnimation : MonoBehaviour
{
    [SerializeField]
    private Color highlightColor = new Color(1f, 0.92f, 0.016f, 1f);

    [SerializeField]
    private float speed = 2f;

    private Renderer objectRenderer;
    private Color baseColor;
    private bool isHighlighted;

    public void StartHighlightAnimation()
    {
        if (isHighlighted)
        {
            return;
        }
        objectRenderer = GetComponentInChildren<Renderer>();
        if (objectRenderer != null)
        {
            baseColor = objectRenderer.material.color;
        }
        isHighlighted = true;
    }

    public void StopHighlightAnimation()
    {
        if (!isHighlighted)
        {
            return;
        }
        isHighlighted = false;
        if (objectRenderer != null)
        {
            objectRenderer.material.color = baseColor;
        }
    }

    private void Update()
    {
        if (isHighlighted && objectRenderer != null)
        {
            float t = Mathf.PingPong(Time.time * speed, 1f);
            objectRenderer.material.color = new Color(
                Mathf.Lerp(baseColor.r, highlightColor.r, t),
                Mathf.Lerp(baseColor.g, highlightColor.g, t),
                Mathf.Lerp(baseColor.b, highlightColor.b, t),
                Mathf.Lerp(baseColor.a, highlightColor.a, t));
        }
    }
}
