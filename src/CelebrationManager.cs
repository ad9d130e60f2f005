/*
 * Runs the level-up ceremony one at a time. It waits until the HUD, overlays and celebration
 * effects allow it, clears the screen, then shows one PlayerLevelUpCelebrationView for each level
 * gained. State lives in static fields that other code sets, such as celebrationFXManager from
 * CelebrationFXManager.Awake.
 */
using Copper;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using System.Collections;
using UnityEngine;

public class CelebrationManager
{
    public static CelebrationFXManager celebrationFXManager;

    public static bool IsInNormalGameState = true;

    public static bool levelUpCeremonyOngoing;

    public static void PlayLevelUpCelebration()
    {
        if (!levelUpCeremonyOngoing)
        {
            levelUpCeremonyOngoing = true;
            // The starting level is the one after lastPlayerLevel. With lastPlayerLevel 4 and
            // PlayerLevel 6, views for levels 5 and 6 are shown in turn.
            Copper.Utils.CoroutineRunner.RunCoroutine(PlayLevelUpCelebrationWhenReady(1 + PlayerLevel.lastPlayerLevel));
        }
    }

    private static IEnumerator PlayLevelUpCelebrationWhenReady(int playerLevel)
    {
        yield return null;
        if (ViewManager.Instance.IsActiveView(ViewID.HUDView))
        {
            yield return new WaitForSeconds(0.5f);
            while (!ViewManager.Instance.IsActiveView(ViewID.MasterOverlay) && !ViewManager.Instance.IsActiveView(ViewID.PrepareForCeremonyView))
            {
                yield return null;
            }
            while (celebrationFXManager.IsPlayingVFX())
            {
                yield return null;
            }
            ViewManager.Instance.RemoveView(ViewID.HUDView);
            ViewManager.Instance.AddView(ViewID.PrepareForCeremonyView);
            ViewManager.Instance.AddView(ViewID.MasterBackLayer);
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }
        else
        {
            while (!IsInNormalGameState || celebrationFXManager.IsPlayingVFX() || ViewManager.Instance.IsOverlayOpen())
            {
                yield return null;
            }
        }
        MainHUDView.ClearScreen();
        ParkManager.currentPark.GetParkEntrance().PlayLevelUpVFX();
        int i = playerLevel;
        int finalPlayerLevel = Account.Instance.PlayerLevel;
        while (i <= finalPlayerLevel)
        {
            ViewManager.Instance.AddView(ViewID.PlayerLevelUpCelebrationView, i);
            // Lets a frame pass so the view just added is active before the loop below polls it.
            yield return null;
            while (ViewManager.Instance.IsActiveView(ViewID.PlayerLevelUpCelebrationView))
            {
                yield return null;
            }
            i++;
        }
        // Cleared only at the end, so calls made during the ceremony are ignored rather than
        // queued.
        levelUpCeremonyOngoing = false;
        yield break;
    }
}
