using System;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// The content of a generic dialog: texts, the two buttons' callbacks and their data, and the
    /// price line that shop dialogs show. It is the data a GameDialogView is opened with.
    /// </summary>
    public class GameDialog
    {
        public string title;
        public string message;
        public string acceptButtonString;

        public GameDialogCallback acceptButtonCallback;
        public object acceptButtonCallbackData;

        public bool closeButtonEnabled = true;
        public GameDialogCallback closeButtonCallback;
        public object closeButtonCallbackData;

        /// <summary>
        /// The id the dialog is shown under, so its view removes the right entry when a button is
        /// pressed. Null means the view's own id.
        /// </summary>
        public IComparable viewId;

        public string cost;
        public bool coinIconEnabled;
        public bool ticketIconEnabled;

        public GameDialog(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// A confirmation with no text of its own, shown under the given id; accepting calls the
        /// callback.
        /// </summary>
        public GameDialog(IComparable viewId, GameDialogCallback acceptButtonCallback)
        {
            this.viewId = viewId;
            this.acceptButtonCallback = acceptButtonCallback;
            message = string.Empty;
        }
    }
}
