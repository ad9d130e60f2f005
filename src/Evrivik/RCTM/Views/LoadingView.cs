using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The loading screen, also shown over the game while something is fetched or paid for. It
    /// stays until it is removed. While the park loads, each update carries the share of the
    /// loading done since the previous one (a float); the bar and the percentage show the total.
    /// </summary>
    public class LoadingView : BaseView
    {
        [SerializeField] private Image progressBar;
        [SerializeField] private Text progressText;

        private float progress;

        public override void UpdateView(object data)
        {
            base.UpdateView(data);
            if (data is float)
            {
                progress = Mathf.Clamp01(progress + (float)data);
                progressBar.fillAmount = progress;
                progressText.text = Mathf.RoundToInt(progress * 100f) + "%";
            }
        }
    }
}
