using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The language choice, opened from the settings in their place. It shows the language the
    /// game is in (English is the one that ships); closing it goes back to the settings.
    /// </summary>
    public class LanguageView : BaseView
    {
        [SerializeField] private Text currentLanguageText;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            OnBackButtonPressed = UI_CloseView;
            currentLanguageText.text = Localization.Instance.GetLocalizedString("generic__english");
            base.TransitionIn(onInComplete);
        }

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView(Constants.ViewIDs.LANGUAGE_VIEW);
            ViewManager.Instance.AddView(Constants.ViewIDs.SETTINGS_VIEW);
        }
    }
}
