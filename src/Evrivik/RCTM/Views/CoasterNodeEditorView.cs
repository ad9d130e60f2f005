using Copper.Module.ViewManagerSystem;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The view that carries the coaster editor's node handles (CoasterNodeWidgets) while a node or
    /// a special insert is selected. The handles are hidden during an edit and shown again after
    /// it; removing the view leaves the handles to the editor, which destroys them.
    /// </summary>
    public class CoasterNodeEditorView : BaseView
    {
        public const int VIEW_ID = ViewRegistry.NODE_WIDGETS;

        public enum CoasterNodeEditorUpdateType
        {
            AttachNodeWidgets
        }

        public struct CoasterNodeEditorData
        {
            public CoasterNodeEditorUpdateType updateType;
            public GameObject widgets;
        }

        private static CoasterNodeEditorView instance;

        private GameObject widgets;

        public override void UpdateView(object data)
        {
            base.UpdateView(data);
            instance = this;
            if (!(data is CoasterNodeEditorData))
            {
                return;
            }
            CoasterNodeEditorData command = (CoasterNodeEditorData)data;
            switch (command.updateType)
            {
                case CoasterNodeEditorUpdateType.AttachNodeWidgets:
                    widgets = command.widgets;
                    if (widgets != null)
                    {
                        widgets.SetActive(true);
                    }
                    break;
            }
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            if (instance == this)
            {
                instance = null;
            }
            widgets = null;
            base.TransitionOut(onOutComplete);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Shows the handles again after an edit.
        /// </summary>
        public static void TurnOnNodeWidgets()
        {
            if (instance != null && instance.widgets != null)
            {
                instance.widgets.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the handles while the node or insert is being edited.
        /// </summary>
        public static void TurnOffNodeWidgets()
        {
            if (instance != null && instance.widgets != null)
            {
                instance.widgets.SetActive(false);
            }
        }
    }
}
