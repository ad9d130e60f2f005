/*
 * Shows the generic dialog filled from a GameDialog given to UpdateView; any other data leaves the
 * last dialog showing. Each button first removes the view through ViewManager, then calls its own
 * callback with its data.
 */
using System;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// The generic dialog: a title, a message, an accept button and an optional close button,
    /// filled from the GameDialog it is opened with. A button closes the dialog, then calls that
    /// button's callback with its data.
    /// </summary>
    public class GameDialogView : BaseView
    {
        public const int VIEW_ID = ViewRegistry.GAME_DIALOG;

        [SerializeField] private Text titleText;
        [SerializeField] private Text messageText;
        [SerializeField] private Text acceptButtonText;
        [SerializeField] private GameObject closeButton;
        [SerializeField] private Text costText;
        [SerializeField] private GameObject coinIcon;
        [SerializeField] private GameObject ticketIcon;

        /// <summary>
        /// The id this dialog is shown under when nothing else says so.
        /// </summary>
        public IComparable viewId = VIEW_ID;

        private GameDialog dialog;

        public override void UpdateView(object data)
        {
            base.UpdateView(data);

            GameDialog gameDialog = data as GameDialog;
            if (gameDialog == null)
            {
                return;
            }
            dialog = gameDialog;
            if (dialog.viewId != null)
            {
                // A dialog's own id replaces the default and stays set, so a later dialog with a
                // null id is removed under the earlier one's id.
                viewId = dialog.viewId;
            }

            titleText.text = dialog.title ?? string.Empty;
            messageText.text = dialog.message ?? string.Empty;
            acceptButtonText.text = dialog.acceptButtonString ?? Localization.Instance.GetLocalizedString("generic__yes");
            closeButton.SetActive(dialog.closeButtonEnabled);
            costText.text = dialog.cost ?? string.Empty;
            costText.gameObject.SetActive(!string.IsNullOrEmpty(dialog.cost));
            coinIcon.SetActive(dialog.coinIconEnabled);
            ticketIcon.SetActive(dialog.ticketIconEnabled);

            // The back button works as the close button only while that button is shown.
            OnBackButtonPressed = dialog.closeButtonEnabled ? (InputSystem.BackButtonPressedHandler)UI_CloseButton : null;
        }

        public void UI_AcceptButton()
        {
            GameDialog pressed = dialog;
            // Closing comes before the callback, so the callback finds this id no longer open and
            // can open a new dialog under it.
            Close();
            if (pressed != null && pressed.acceptButtonCallback != null)
            {
                pressed.acceptButtonCallback(pressed.acceptButtonCallbackData);
            }
        }

        public void UI_CloseButton()
        {
            GameDialog pressed = dialog;
            Close();
            if (pressed != null && pressed.closeButtonCallback != null)
            {
                pressed.closeButtonCallback(pressed.closeButtonCallbackData);
            }
        }

        private void Close()
        {
            // The id ViewManager gave the view when it opened wins, so a dialog opened with
            // AddView(ViewIDS.Dialog) is removed under GAME_DIALOG. The viewId field is used only
            // when that id is null.
            ViewManager.Instance.RemoveView(viewID ?? viewId);
        }
    }
}
