/*
 * Plays the particle and sound effects for celebrations: level-up fireworks and confetti, mission
 * reward bursts, achievement bursts, and gift and shop bursts shown over canvas objects. Awake
 * stores the instance in CelebrationManager.celebrationFXManager, which waits on IsPlayingVFX
 * before starting its level-up ceremony. Effects that use a canvas run as coroutines through
 * Copper.Utils.CoroutineRunner in two steps. First, a starter cancels any effect of its group that
 * is still running, activates the canvases and plays the burst. Then a watcher polls each frame
 * until the burst ends or is cancelled, hides the canvases and clears the group's
 * current-animation field. Achievements form one group, and gift and shop effects share the other.
 */
using Copper;
using Evrivik.RCTM.Sound;
using System.Collections;
using UnityEngine;

public class CelebrationFXManager : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem coinsVFX;

    [SerializeField]
    private ParticleSystem ticketsVFX;

    [SerializeField]
    private ParticleSystem xpVFX;

    [SerializeField]
    private ParticleSystem fireworksVFX;

    [SerializeField]
    private ParticleSystem confettiVFX;

    [SerializeField]
    private ParticleSystem achievementTicketsVFX;

    [SerializeField]
    private ParticleSystem achievementMedalVFX;

    [SerializeField]
    private ParticleSystem giftCoinsVFX;

    /// <summary>
    /// Holds the watcher coroutine of the running achievement effect, or null when none is running.
    /// Starters poll it to learn when a cancelled watcher has finished hiding its canvases.
    /// </summary>
    private IEnumerator currentAchievementAnimation;

    /// <summary>
    /// A starter sets this to true so the running achievement watcher stops waiting on its
    /// particles and cleans up at once. It is reset to false before the next watcher starts.
    /// </summary>
    private bool shouldStopCurrentAchievementAnimation;

    /// <summary>
    /// All gift and shop effects share this field, so starting any of them cancels whichever gift
    /// or shop effect is still shown.
    /// </summary>
    private IEnumerator currentGiftAnimation;

    private bool shouldStopCurrentGiftAnimation;

    /// <summary>
    /// Number of seconds fireworks and confetti run after a level-up before DelayStopFireworks and
    /// DelayStopConfetti stop them.
    /// </summary>
    private float loopingFXDurationSeconds = 20f;

    /// <summary>
    /// IsPlayingVFX counts only the first 1.2 seconds of a mission or achievement burst as playing.
    /// A longer tail is ignored after that.
    /// </summary>
    private float missionVFXMainDurationSeconds = 1.2f;

    void Awake()
    {
        // The last instance to wake wins. CelebrationManager calls IsPlayingVFX on this reference
        // without a null check.
        CelebrationManager.celebrationFXManager = this;
    }

    public void PlayLevelUpVFX()
    {
        // The level-up sound plays on every call, even when fireworks and confetti are already
        // running.
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.LevelUp, 1f);
        // The isPlaying check keeps a second call during a running show from starting another
        // looping fireworks sound and another delayed stop.
        if (fireworksVFX != null && !fireworksVFX.isPlaying)
        {
            SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.LevelUpFireworks, 1f);
            PlayFireworks();
            Copper.Utils.CoroutineRunner.RunCoroutine(DelayStopFireworks());
        }
        if (confettiVFX != null && !confettiVFX.isPlaying)
        {
            PlayConfetti();
            Copper.Utils.CoroutineRunner.RunCoroutine(DelayStopConfetti());
        }
    }

    public void PlayFireworks()
    {
        if (fireworksVFX != null)
        {
            fireworksVFX.Play();
        }
    }

    public void StopFireworks()
    {
        if (fireworksVFX != null)
        {
            fireworksVFX.Stop();
        }
    }

    public void ClearFireworks()
    {
        if (fireworksVFX != null)
        {
            fireworksVFX.Clear();
        }
    }

    /// <summary>
    /// Waits loopingFXDurationSeconds, then stops the fireworks. A PlayFireworks call in between
    /// does not reset the wait.
    /// </summary>
    public IEnumerator DelayStopFireworks()
    {
        yield return new WaitForSeconds(loopingFXDurationSeconds);
        StopFireworks();
    }

    public void PlayConfetti()
    {
        if (confettiVFX != null)
        {
            confettiVFX.Play();
        }
    }

    public void StopConfetti()
    {
        if (confettiVFX != null)
        {
            confettiVFX.Stop();
        }
    }

    public void ClearConfetti()
    {
        if (confettiVFX != null)
        {
            confettiVFX.Clear();
        }
    }

    public IEnumerator DelayStopConfetti()
    {
        yield return new WaitForSeconds(loopingFXDurationSeconds);
        StopConfetti();
    }

    /// <summary>
    /// The sound plays only when the particle system is assigned, so a missing reference is silent
    /// as well as invisible.
    /// </summary>
    public void PlayMissionCoinsVFX()
    {
        if (coinsVFX != null)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect, 1f);
            coinsVFX.Play();
        }
    }

    public void PlayMissionTicketsVFX()
    {
        if (ticketsVFX != null)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect, 1f);
            ticketsVFX.Play();
        }
    }

    public void PlayMissionXpVFX()
    {
        if (xpVFX != null)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.XpCollect, 1f);
            xpVFX.Play();
        }
    }

    /// <summary>
    /// Returns true while any of the five mission or achievement bursts is playing and its time is
    /// within missionVFXMainDurationSeconds, or while MainHUDView.ceremonyLock is set. Fireworks,
    /// confetti and giftCoinsVFX are not checked. For example, coinsVFX playing at time 0.8 gives
    /// true, but at 1.5 it is skipped.
    /// </summary>
    public bool IsPlayingVFX()
    {
        if (coinsVFX != null && coinsVFX.isPlaying && coinsVFX.time <= missionVFXMainDurationSeconds)
        {
            return true;
        }
        if (ticketsVFX != null && ticketsVFX.isPlaying && ticketsVFX.time <= missionVFXMainDurationSeconds)
        {
            return true;
        }
        if (xpVFX != null && xpVFX.isPlaying && xpVFX.time <= missionVFXMainDurationSeconds)
        {
            return true;
        }
        if (achievementTicketsVFX != null && achievementTicketsVFX.isPlaying && achievementTicketsVFX.time <= missionVFXMainDurationSeconds)
        {
            return true;
        }
        if (achievementMedalVFX != null && achievementMedalVFX.isPlaying && achievementMedalVFX.time <= missionVFXMainDurationSeconds)
        {
            return true;
        }
        // A ceremony lock counts as busy even when no particles are playing, so the level-up wait
        // also holds off during it.
        if (Evrivik.RCTM.Views.MainHUDView.ceremonyLock)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns at once because the work runs as a coroutine, so callers cannot know when the
    /// canvases become active.
    /// </summary>
    public void PlayAchievementVFX(GameObject[] canvasVFX)
    {
        Copper.Utils.CoroutineRunner.RunCoroutine(DoPlayAchievementVFX(canvasVFX));
    }

    private IEnumerator DoPlayAchievementVFX(GameObject[] canvasVFX)
    {
        // Nothing happens when either achievement system is unassigned or the array is null or
        // empty. No watcher starts and the canvases stay as they are.
        if (achievementTicketsVFX != null && achievementMedalVFX != null && canvasVFX != null && canvasVFX.Length > 0)
        {
            // Tells any running watcher to stop waiting. The loop below then waits until that
            // watcher has hidden its old canvases and cleared currentAchievementAnimation. If no
            // watcher is running, the loop does not wait.
            shouldStopCurrentAchievementAnimation = true;
            while (currentAchievementAnimation != null)
            {
                yield return null;
            }
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect, 1f);
            int j = canvasVFX.Length;
            int i = 0;
            while (i < j) {
                canvasVFX[i].SetActive(true);
                i++;
            }
            achievementTicketsVFX.Play();
            achievementMedalVFX.Play();
            // The flag is cleared before the new watcher starts, so the watcher does not see the
            // stop request meant for the previous one and quit at once.
            shouldStopCurrentAchievementAnimation = false;
            currentAchievementAnimation = DisableCanvasForAchievementVFXWhenDone(canvasVFX);
            Copper.Utils.CoroutineRunner.RunCoroutine(currentAchievementAnimation);
        }
    }

    private IEnumerator DisableCanvasForAchievementVFXWhenDone(GameObject[] canvasVFX)
    {
        // Keeps waiting until both bursts stop or a newer achievement effect asks this watcher to
        // quit.
        while (!shouldStopCurrentAchievementAnimation && (achievementTicketsVFX.isPlaying || achievementMedalVFX.isPlaying))
        {
            yield return null;
        }
        int j = canvasVFX.Length;
        int i = 0;
        while (i < j) {
            // Entries destroyed in the meantime compare equal to null under Unity's object rules
            // and are skipped.
            if (canvasVFX[i] != null)
            {
                canvasVFX[i].SetActive(false);
            }
            i++;
        }
        // Clearing this releases any starter waiting in DoPlayAchievementVFX.
        currentAchievementAnimation = null;
    }

    /// <summary>
    /// itemID is compared with the Gifts enum. Only tickets and coins start an effect. Any other
    /// value does nothing, and no OnGiftCeremonyFinish callback is made.
    /// </summary>
    public void PlayGiftVFX(int itemID, GiftFriendData giftData, GameObject canvasVFX)
    {
        switch (itemID)
        {
            case (int)Gifts.tickets:
                Copper.Utils.CoroutineRunner.RunCoroutine(DoPlayTicketsGiftVFX(giftData, canvasVFX));
                break;
            case (int)Gifts.coins:
                Copper.Utils.CoroutineRunner.RunCoroutine(DoPlayCoinsGiftVFX(giftData, canvasVFX));
                break;
        }
    }

    private IEnumerator DoPlayTicketsGiftVFX(GiftFriendData giftData, GameObject canvasVFX)
    {
        // The check is on achievementTicketsVFX, the burst that is played.
        if (achievementTicketsVFX != null && canvasVFX != null)
        {
            // Cancels any gift or shop effect still shown, because all of them share
            // currentGiftAnimation and this flag.
            shouldStopCurrentGiftAnimation = true;
            while (currentGiftAnimation != null)
            {
                yield return null;
            }
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect, 1f);
            canvasVFX.SetActive(true);
            achievementTicketsVFX.Play();
            shouldStopCurrentGiftAnimation = false;
            currentGiftAnimation = DisableCanvasForTicketsGiftVFXWhenDone(giftData, canvasVFX);
            Copper.Utils.CoroutineRunner.RunCoroutine(currentGiftAnimation);
        }
    }

    private IEnumerator DisableCanvasForTicketsGiftVFXWhenDone(GiftFriendData giftData, GameObject canvasVFX)
    {
        // Also exits when a newer gift or shop effect cancels it. In both cases the canvas is
        // hidden and the gift is reported finished.
        while (!shouldStopCurrentGiftAnimation && achievementTicketsVFX.isPlaying)
        {
            yield return null;
        }
        if (canvasVFX != null)
        {
            canvasVFX.SetActive(false);
        }
        currentGiftAnimation = null;
        // The gift is reported even when the watcher is cancelled early, so each started watcher
        // sends one finish callback.
        SocialGiftView.OnGiftCeremonyFinish(giftData);
    }

    private IEnumerator DoPlayCoinsGiftVFX(GiftFriendData giftData, GameObject canvasVFX)
    {
        // The check is on giftCoinsVFX, the burst that is played.
        if (giftCoinsVFX != null && canvasVFX != null)
        {
            shouldStopCurrentGiftAnimation = true;
            while (currentGiftAnimation != null)
            {
                yield return null;
            }
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect, 1f);
            canvasVFX.SetActive(true);
            giftCoinsVFX.Play();
            shouldStopCurrentGiftAnimation = false;
            currentGiftAnimation = DisableCanvasForCoinsGiftVFXWhenDone(giftData, canvasVFX);
            Copper.Utils.CoroutineRunner.RunCoroutine(currentGiftAnimation);
        }
    }

    private IEnumerator DisableCanvasForCoinsGiftVFXWhenDone(GiftFriendData giftData, GameObject canvasVFX)
    {
        while (!shouldStopCurrentGiftAnimation && giftCoinsVFX.isPlaying)
        {
            yield return null;
        }
        if (canvasVFX != null)
        {
            canvasVFX.SetActive(false);
        }
        currentGiftAnimation = null;
        // Sends the same finish callback as the tickets watcher. The shop watchers below send
        // none.
        SocialGiftView.OnGiftCeremonyFinish(giftData);
    }

    public void PlayShopItemCoinsVFX(GameObject canvasVFX)
    {
        Copper.Utils.CoroutineRunner.RunCoroutine(DoPlayShopCoinsVFX(canvasVFX));
    }

    /// <summary>
    /// Follows the same steps as DoPlayCoinsGiftVFX, but its watcher sends no gift callback.
    /// Because it shares the gift fields, a shop purchase can cut short a gift effect, and the
    /// reverse.
    /// </summary>
    private IEnumerator DoPlayShopCoinsVFX(GameObject canvasVFX)
    {
        if (giftCoinsVFX != null && canvasVFX != null)
        {
            shouldStopCurrentGiftAnimation = true;
            while (currentGiftAnimation != null)
            {
                yield return null;
            }
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect, 1f);
            canvasVFX.SetActive(true);
            giftCoinsVFX.Play();
            shouldStopCurrentGiftAnimation = false;
            currentGiftAnimation = DisableCanvasForCoinsShopVFXWhenDone(canvasVFX);
            Copper.Utils.CoroutineRunner.RunCoroutine(currentGiftAnimation);
        }
    }

    private IEnumerator DisableCanvasForCoinsShopVFXWhenDone(GameObject canvasVFX)
    {
        while (!shouldStopCurrentGiftAnimation && giftCoinsVFX.isPlaying)
        {
            yield return null;
        }
        if (canvasVFX != null)
        {
            canvasVFX.SetActive(false);
        }
        currentGiftAnimation = null;
    }

    public void PlayShopItemTicketsVFX(GameObject canvasVFX)
    {
        Copper.Utils.CoroutineRunner.RunCoroutine(DoPlayShopTicketsVFX(canvasVFX));
    }

    /// <summary>
    /// Plays achievementTicketsVFX, the same system used by achievement and ticket-gift effects.
    /// </summary>
    private IEnumerator DoPlayShopTicketsVFX(GameObject canvasVFX)
    {
        if (achievementTicketsVFX != null && canvasVFX != null)
        {
            shouldStopCurrentGiftAnimation = true;
            while (currentGiftAnimation != null)
            {
                yield return null;
            }
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TicketCollect, 1f);
            canvasVFX.SetActive(true);
            achievementTicketsVFX.Play();
            shouldStopCurrentGiftAnimation = false;
            currentGiftAnimation = DisableCanvasForTicketsShopVFXWhenDone(canvasVFX);
            Copper.Utils.CoroutineRunner.RunCoroutine(currentGiftAnimation);
        }
    }

    private IEnumerator DisableCanvasForTicketsShopVFXWhenDone(GameObject canvasVFX)
    {
        // Stops waiting when the tickets burst ends or another gift or shop effect starts.
        while (!shouldStopCurrentGiftAnimation && achievementTicketsVFX.isPlaying)
        {
            yield return null;
        }
        if (canvasVFX != null)
        {
            canvasVFX.SetActive(false);
        }
        currentGiftAnimation = null;
    }
}
