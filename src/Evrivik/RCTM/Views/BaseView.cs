/*
 * Base for views that connects the device back button to a handler only while the view is shown
 * and focused. Transitions and focus changes set an active flag and register or unregister the
 * handler. The handler property re-registers a replacement when needed, so subclasses can assign
 * it before or after calling base.TransitionIn.
 */
using Copper.Module.ViewManagerSystem;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    public class BaseView : MonoBehaviour, IView
    {
        private System.IComparable _viewID;
        protected InputSystem.BackButtonPressedHandler onBackButtonPressed;

        /// <summary>
        /// Tracks whether onBackButtonPressed is currently added to InputSystem, so it is never
        /// added twice or removed when absent.
        /// </summary>
        private bool backButtonRegistered;

        /// <summary>
        /// True while the view is in and has focus, so a handler assigned then is subscribed.
        /// </summary>
        private bool viewActive;

        #region IView Members
        public System.IComparable viewID
        {
            get
            {
                return _viewID;
            }
        }

        protected InputSystem.BackButtonPressedHandler OnBackButtonPressed
        {
            get
            {
                return onBackButtonPressed;
            }
            set
            {
                // Reads the state before unregistering, so a handler swapped while the view is
                // shown takes over the back button; a handler set while the view is hidden is only
                // stored.
                bool reRegister = backButtonRegistered || viewActive;
                UnregisterBackButtonAction();
                onBackButtonPressed = value;
                if (reRegister)
                {
                    RegisterBackButtonAction();
                }
            }
        }

        protected void RegisterBackButtonAction()
        {
            if (onBackButtonPressed != null && !backButtonRegistered)
            {
                backButtonRegistered = true;
                InputSystem.onBackButtonPressed += onBackButtonPressed;
            }
        }

        protected void UnregisterBackButtonAction()
        {
            if (onBackButtonPressed != null && backButtonRegistered)
            {
                backButtonRegistered = false;
                InputSystem.onBackButtonPressed -= onBackButtonPressed;
            }
        }

        public virtual void DestroyView()
        {

        }

        public void SetViewID(System.IComparable viewID)
        {
            _viewID = viewID;
        }

        public virtual void TransitionIn(ViewTransitionComplete onInComplete)
        {
            viewActive = true;
            RegisterBackButtonAction();
            // The callback runs synchronously, after the handler has been registered.
            onInComplete();
        }

        public virtual void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            viewActive = false;
            UnregisterBackButtonAction();
            onOutComplete();
        }

        public virtual void UpdateView(object data)
        {

        }

        public virtual void ViewLostFocus()
        {
            viewActive = false;
            UnregisterBackButtonAction();
        }

        public virtual void ViewGainedFocus()
        {
            viewActive = true;
            RegisterBackButtonAction();
        }
        #endregion
    }
}
