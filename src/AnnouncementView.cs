/*
 * Displays one announcement object inside a view. UpdateView either attaches the announcement
 * under an anchor or, when given the CloseView command, closes the view. Closing records the
 * announcement as last seen on the account, removes the view and returns the game to its normal
 * state. The transition out that follows may start a tutorial step, then unloads the
 * announcements.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;

public class AnnouncementView : Evrivik.RCTM.Views.BaseView
{
    public enum ViewCommand
    {
        None,
        CloseView
    }

    #region Data

    [SerializeField]
    private RectTransform announcementAnchor;

    private Announcement currentAnnouncement;

    #endregion

    #region BaseView Stuff
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        OnBackButtonPressed = UI_CloseButton;
        Copper.Module.ViewManagerSystem.ViewManager.Instance.UpdateView(ViewID.MainHUDView, Evrivik.RCTM.Views.MainHUDView.UpdateViewCommand.ChangeToFullView);
        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        // currentAnnouncement is only set by UpdateView, so an Announcement must be passed in
        // before this view transitions out.
        if (currentAnnouncement.GetAnnouncementType() == "CC")
        {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "StartNewChallenge");
        }
        AnnouncementManager.Instance.UnloadAnnouncements();
        base.TransitionOut(onOutComplete);
    }
    #endregion

    #region UI_Events

    public void UI_CloseButton()
    {
        CloseView();
    }

    #endregion

    #region View

    private void CloseView()
    {
        Account.Instance.StoreLastSeenAnnouncement(currentAnnouncement);
        Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(ViewID.AnnouncementView, null, false);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
    }
    #endregion

    #region BaseView
    public override void UpdateView(object data)
    {
        if (data is Announcement)
        {
            currentAnnouncement = (Announcement)data;
            // Passing false keeps the announcement's local position, rotation and scale, so it
            // lays out relative to the anchor instead of keeping its world placement.
            currentAnnouncement.gameObject.transform.SetParent(announcementAnchor.gameObject.transform, false);
        }
        else if (data is ViewCommand)
        {
            switch ((ViewCommand)data)
            {
                case ViewCommand.CloseView:
                    CloseView();
                    break;
            }
        }
    }
    #endregion
}
