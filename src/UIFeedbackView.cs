using Copper.Module.ViewManagerSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short feedback shown over the park where something happened, such as the coins collected at a
/// building: a "+amount" label that rises and fades away.
/// </summary>
public class UIFeedbackView : MonoBehaviour
{
    private const float LIFETIME = 1.5f;
    private const float RISE_PER_SECOND = 60f;

    private Text label;
    private float age;

    /// <summary>
    /// Shows "+amount" on screen over a point of the park.
    /// </summary>
    public static void AddCoinsCollectedUIElement(Vector3 worldPosition, int amount)
    {
        GameObject layer = GameObject.Find("/" + ViewManager.CANVAS_NAME + "/" + ViewManager.LAYER_OVERLAY);
        GameObject go = new GameObject("CoinsCollectedFeedback", typeof(RectTransform));
        if (layer != null)
        {
            go.transform.SetParent(layer.transform, false);
        }
        if (Camera.main != null)
        {
            go.transform.position = Camera.main.WorldToScreenPoint(worldPosition);
        }
        UIFeedbackView feedback = go.AddComponent<UIFeedbackView>();
        feedback.label = go.AddComponent<Text>();
        feedback.label.text = "+" + amount;
    }

    private void Update()
    {
        age += Time.deltaTime;
        transform.position += Vector3.up * RISE_PER_SECOND * Time.deltaTime;
        Color color = label.color;
        color.a = Mathf.Clamp01(1f - age / LIFETIME);
        label.color = color;
        if (age >= LIFETIME)
        {
            Destroy(gameObject);
        }
    }
}
