using UnityEngine;

/// <summary>
/// A HUD element that opens and closes an information bubble when pressed.
/// </summary>
public class BasicUIBubble : MonoBehaviour
{
    [SerializeField]
    protected GameObject bubble;

    // The bubble starts closed.
    private void Awake()
    {
        bubble.SetActive(false);
    }

    public virtual void UI_BubblePressed()
    {
        bubble.SetActive(!bubble.activeSelf);
    }
}
