using System.Collections;
using Copper.Module.ViewManagerSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// A short message shown over the game, opened with the message string. It closes by itself
    /// after a few seconds, or when tapped.
    /// </summary>
    public class SimpleMessageWindowView : BaseView
    {
        public const int VIEW_ID = ViewRegistry.MESSAGE_FEEDBACK;

        private const float DISPLAY_SECONDS = 3f;

        [SerializeField] private Text messageText;

        public override void UpdateView(object data)
        {
            base.UpdateView(data);
            string message = data as string;
            if (message != null)
            {
                messageText.text = message;
            }
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            base.TransitionIn(onInComplete);
            StartCoroutine(CloseAfterDelay());
        }

        public void UI_Close()
        {
            ViewManager.Instance.RemoveView(viewID);
        }

        private IEnumerator CloseAfterDelay()
        {
            yield return new WaitForSeconds(DISPLAY_SECONDS);
            UI_Close();
        }
    }
}
