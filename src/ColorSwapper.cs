/*
 * Takes the Graphic's colour at each enable as its normal colour, flips to the warning colour and
 * back each period of frame time, and restores the normal colour on disable.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, makes the text or image on its object blink between its own colour and the
/// warning colour.
/// </summary>
public class ColorSwapper : MonoBehaviour
{
    [SerializeField]
    private Color warningColor = Color.red;

    [SerializeField]
    private float period = 0.5f;

    private Graphic graphic;
    private Color normalColor;
    private float elapsed;
    private bool showingWarning;

    private void OnEnable()
    {
        graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            // Read again on each enable, so a colour set while disabled becomes the new normal
            // colour.
            normalColor = graphic.color;
        }
        elapsed = 0f;
        showingWarning = false;
    }

    private void Update()
    {
        if (graphic == null)
        {
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed >= period)
        {
            // Subtracting keeps the overshoot, so the rhythm holds: period 0.5 and elapsed 0.62
            // leaves 0.12.
            elapsed -= period;
            showingWarning = !showingWarning;
            graphic.color = showingWarning ? warningColor : normalColor;
        }
    }

    private void OnDisable()
    {
        // Only the warning colour needs undoing.
        if (graphic != null && showingWarning)
        {
            graphic.color = normalColor;
        }
        showingWarning = false;
    }
}
