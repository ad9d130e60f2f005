using UnityEngine;

/// <summary>
/// Watches the frame rate. Video ads are allowed only while the game runs smoothly enough; it
/// also shows or hides the frame-rate read-out of the debug menu.
/// </summary>
public class FPSGuard : MonoBehaviour
{
    private const float MIN_FPS_FOR_VIDEO_ADS = 20f;
    private const float SMOOTHING = 0.1f;

    private static FPSGuard instance;

    public static FPSGuard Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("FPSGuard");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FPSGuard>();
            }
            return instance;
        }
    }

    private float averageFps = 60f;
    private bool debugMenuVisible;

    public bool ShouldAllowVideoAds
    {
        get
        {
            return averageFps >= MIN_FPS_FOR_VIDEO_ADS;
        }
    }

    public void ToggleDebugMenuVisibility()
    {
        debugMenuVisible = !debugMenuVisible;
        Debug.Log("FPSGuard: debug menu " + (debugMenuVisible ? "shown" : "hidden") + ", " + Mathf.RoundToInt(averageFps) + " fps");
    }

    private void Update()
    {
        if (Time.unscaledDeltaTime > 0f)
        {
            averageFps = Mathf.Lerp(averageFps, 1f / Time.unscaledDeltaTime, SMOOTHING);
        }
    }
}
