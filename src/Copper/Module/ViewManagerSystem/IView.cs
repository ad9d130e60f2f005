using System;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// What the view manager asks of a view: its id, its data, its transitions in and out, and
    /// focus when another view covers it or uncovers it.
    /// </summary>
    public interface IView
    {
        IComparable viewID { get; }

        void SetViewID(IComparable viewID);

        void UpdateView(object data);

        void TransitionIn(ViewTransitionComplete onInComplete);

        void TransitionOut(ViewTransitionComplete onOutComplete);

        void ViewLostFocus();

        void ViewGainedFocus();

        void DestroyView();
    }
}
