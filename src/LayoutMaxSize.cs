using UnityEngine;

/// <summary>
/// Keeps its object no wider than a maximum; the width is checked each time it is enabled.
/// </summary>
public class LayoutMaxSize : MonoBehaviour
{
    [SerializeField]
    private float maxWidth = 200f;

    private void OnEnable()
    {
        RectTransform rectTransform = transform as RectTransform;
        if (rectTransform != null && rectTransform.sizeDelta.x > maxWidth)
        {
            rectTransform.sizeDelta = new Vector2(maxWidth, rectTransform.sizeDelta.y);
        }
    }
}
