/*
 * Keeps a game clock anchored to server time. A cloud script call returns milliseconds since the
 * Unix epoch, which are stored together with a stopwatch started at that moment. The current time
 * is that anchor plus the stopwatch's elapsed seconds multiplied by a speed factor. Losing focus
 * or pausing snapshots the time and drops the anchor. Resuming waits for the connectivity check
 * and the Playfab login before fetching again, and after a sync it requests a park reload if the
 * snapshot is older than a configured number of minutes. The getters turn this clock into minute
 * deltas, deadlines and elapsed-wait checks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Evrivik.RCTM.DeLorean
{
    public class TimeManager : MonoBehaviour
    {
        #region Localization Keys
        private static readonly string ErrorTitle = "error_title_data_problem";
        private static readonly string ErrorMessage = "TimeManager:GetDateTimeFromPlayfab";
        #endregion

        #region singleton

        /// <summary>
        /// Server time at the moment chrono started; null until a fetch succeeds, and null again
        /// while paused.
        /// </summary>
        private DateTime? dateTime;
        /// <summary>
        /// Time snapshot taken on pause and returned by GetDateTime while offline; it is cleared
        /// after a later sync has checked it for a reload.
        /// </summary>
        private DateTime? previousDateTime;
        private Stopwatch chrono;
        private Stopwatch ping;
        private bool online;
        private bool isPaused;
        /// <summary>
        /// Multiplier applied to real elapsed seconds; 1 is real time and 0 freezes the clock.
        /// </summary>
        private float timeFactor = 1;
        /// <summary>
        /// Number of fetch attempts made before the game is closed with an error.
        /// </summary>
        private int amountOfRetries = 3;

        #region Instance

        private static TimeManager instance;

        public static TimeManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Resets the engine time scale to real speed, matching the starting timeFactor
                    // of 1.
                    Time.timeScale = 1;

                    var go = new GameObject("TimeManager", typeof(RectTransform));

                    instance = go.AddComponent<TimeManager>();

                    // Keeps the manager across scene loads, so the clock anchor and the snapshot
                    // survive them.
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        #endregion

        public void Awake()
        {
            // AddComponent runs Awake at once, so the first time fetch starts on the first
            // Instance access.
            RequestDateTimeServer();
        }

        public void Initialize()
        {
        }

        #region pause/resume

        private void OnApplicationFocus(bool focusStatus)
        {
            // Losing focus is treated as a pause and regaining it as a resume, so both events run
            // the same snapshot and refetch logic.
            OnApplicationPause(!focusStatus);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // Only the first snapshot is kept, so a focus loss followed by a pause does not
                // overwrite it; if no time is available, the snapshot stays null.
                if (previousDateTime == null)
                {
                    previousDateTime = GetDateTimeDirectly();
                }

                // Going offline makes GetDateTime return the snapshot instead of a stopwatch-based
                // time until the next successful sync.
                online  = false;
                dateTime = null;
            }
            else
            {
                RequestDateTimeServer();
            }
        }

        #endregion

        #region Server

        private void RequestDateTimeServer()
        {
            // Clears the anchor and the stopwatch so nothing extrapolates from stale server time
            // while the request is in flight; if online is still true, GetDateTime returns null
            // during this window.
            SetServerDateTime(null);

            CoroutineRunner.RunCoroutine(RunRequestDateTimeServer());
        }

        private IEnumerator RunRequestDateTimeServer()
        {
            ConnectionManager.StartCheckForInternetConnection("popup__social__retry_connection__message");
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1);
            // Polls once per second until the connectivity check finishes; with no internet the
            // coroutine ends and no fetch is made.
            while (!ConnectionManager.checkingDone)
            {
                yield return waitForSecondsInstance;
            }

            if (ConnectionManager.hasInternetConnection)
            {
                if (SocialPlatformsManager.Instance.IsPlayfabConnected())
                {
                    // Removes a handler left from an earlier unauthenticated request, so a later
                    // authentication event does not start a second fetch.
                    SocialEventManager.OnPlayfabAuthenticated -= OnPlayfabAuthenticated;
                    OnPlayfabAuthenticated(true);
                }
                else
                {
                    // The fetch waits for the authentication event; a failed authentication does
                    // nothing.
                    SocialEventManager.OnPlayfabAuthenticated += OnPlayfabAuthenticated;
                }
            }
        }

        private void OnPlayfabAuthenticated(bool success)
        {
            if (success)
            {
                GetDateTimeWithRetries(amountOfRetries);
                // ping starts here and is stopped in ResultDateTime when a result arrives.
                ping = Stopwatch.StartNew();
            }
        }

        private void GetDateTimeWithRetries(int retries)
        {
            if (retries > 0)
            {
                // The local function captures retries, so each failure decrements it before
                // retrying; starting from 3 this makes three attempts, and the following call with
                // 0 closes the game.
                void OnRetry() => GetDateTimeWithRetries(--retries);

                GetDateTimeFromPlayfab(OnFailAction: OnRetry);
            }
            else
            {
                // The title is localized, but the message is the ErrorMessage constant passed as
                // it is.
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString(ErrorTitle), ErrorMessage);
            }
        }

        #endregion

        public void GetDateTimeFromPlayfab(System.Action OnSuccessAction = null, System.Action OnFailAction = null)
        {
            // An exception thrown while sending the request goes to the same failure callback as
            // an error response.
            try
            {
                var request   = new ExecuteCloudScriptRequest { FunctionName = "GetDateTime" };
                PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
                {
                    ResultDateTime(result);
                    if (OnSuccessAction != null)
                    {
                        OnSuccessAction();
                    }
                }, (error) =>
                {
                    ResultDateTimeError(error);
                    if (OnFailAction != null)
                    {
                        OnFailAction();
                    }
                });
            }
            catch (Exception)
            {
                if (OnFailAction != null)
                {
                    OnFailAction();
                }
            }
        }

        // ReSharper disable once UnusedParameter.Local
        private void ResultDateTimeError(PlayFabError error)
        {
        }

        private void ResultDateTime(ExecuteCloudScriptResult result)
        {
            var resultData = (PlayFab.Json.JsonObject)result.FunctionResult;

            // A missing function result restarts the retry cycle with the full retry count.
            if (resultData == null)
            {
                GetDateTimeWithRetries(amountOfRetries);
                return;
            }
            

            ping.Stop();


            // The server value is read from the messageValue entry as a string of milliseconds.
            resultData.TryGetValue("messageValue", out object timeData);

            string timeString = (string)timeData;

            if (double.TryParse(timeString, out var utcTime))
            {
                // The value counts milliseconds since the Unix epoch, so it is added to a UTC
                // epoch DateTime.
                DateTime serverDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                serverDate = serverDate.AddMilliseconds(utcTime);

                SetServerDateTime(serverDate);
                // online is only set to true by a parsed server response; ForceDateTime changes
                // the anchor without touching it.
                online = true;
                if (dateTime.HasValue)
                {
                    // The current time is saved to PlayerPrefs as LastDateTime unless the
                    // LastDateTimeLock flag is set or an object tagged ParkSettingsView exists.
                    if (!PlayerPrefsX.GetBool("LastDateTimeLock"))
                    {
                        var parkSettingsView = GameObject.FindGameObjectWithTag("ParkSettingsView");
                        if (parkSettingsView == null)
                        {
                            PlayerPrefs.SetString("LastDateTime", JsonUtilityX.DateTime2String(dateTime));
                        }                        
                    }
                    if (previousDateTime.HasValue)
                    {
                        // Compares the pause snapshot with the fresh server time; for example,
                        // with a threshold of 30 and a snapshot 45 minutes old, a park reload is
                        // requested.
                        if (IsTimeOver(SimulationParameters.GetForceReloadDeltaTimeInMinutes(), previousDateTime))
                        {
                            EventSystem.Dispatch(GameStateEvent.ReloadParkRequested);
                        }
                            // The snapshot is cleared whether or not a reload was requested, so it
                            // is checked once per resume.
                            previousDateTime = null;
                    }
                }
            }
            else
            {
                // An unparsable value also restarts the retry cycle with the full count.
                GetDateTimeWithRetries(amountOfRetries);                
            }
        }

        private void SetServerDateTime(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                // The stopwatch restarts with each new anchor, so elapsed time is measured from
                // the moment the anchor was set.
                chrono = Stopwatch.StartNew();
            }
            else
            {
                chrono = null;
            }

            this.dateTime = dateTime;
        }

        private void RefreshTimeScale()
        {
            if (timeFactor == 0)
            {
                Time.timeScale = 0;
            }
            else if (timeFactor == 0.5f)
            {
                Time.timeScale = 0.5f;
            }
            else if (timeFactor == 1)
            {
                Time.timeScale = 1;
            }
            else
            {
                // Maps large factors onto a log scale, e.g. factor 60 gives about 1 +
                // 100*ln60/ln86400 ≈ 37.0, and 86400 gives 101, clamped to 100.
                Time.timeScale = Mathf.Clamp((Mathf.Log(timeFactor) / Mathf.Log(86400)) * 100 + 1, 0, 100);
            }
        }

        #region Get

        private DateTime? GetDateTimeDirectly()
        {
            if (dateTime != null && chrono != null)
            {
                // For example, with timeFactor 60 and 10 real seconds elapsed, the result is the
                // anchor plus 600 seconds.
                return dateTime.Value.AddSeconds(chrono.Elapsed.TotalSeconds * timeFactor);
            }

            return null;
        }

        #endregion

        #region Setters
            
        public void ForceDateTime(string datetime)
        {
            // RoundtripKind keeps the Kind the string implies, such as UTC for a trailing Z; a
            // malformed string throws FormatException.
            ForceDateTime(DateTime.Parse(datetime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
        }

        public void ForceDateTime(DateTime datetime)
        {
            SetServerDateTime(datetime);
        }

        public void ForceRequestDateTime()
        {
            RequestDateTimeServer();
        }

        public void SetTimeFactor(float factor)
        {
            // Rebasing the anchor on the current scaled time first means only time after this call
            // uses the new factor; for example, 10 s at factor 60 is banked as 600 s before
            // switching to 1.
            SetServerDateTime(GetDateTimeDirectly());
            timeFactor = factor;
            RefreshTimeScale();
        }

        #endregion

        #region Getters

        public float GetTimeFactor()
        {
            return timeFactor;
        }

        public DateTime? GetDateTime()
        {
            if (!online)
            {
                // While offline this is the pause snapshot, which does not advance, or null if no
                // snapshot was taken.
                return previousDateTime;
            }

            return GetDateTimeDirectly();
        }

        /// <summary>
        /// Returns the minutes since lastTime and moves lastTime to now. The first call with a null
        /// lastTime only seeds it and returns 0. A null current time leaves lastTime unchanged and
        /// returns 0.
        /// </summary>
        public double GetDeltaTime(ref DateTime? lastTime)
        {
            DateTime? time = GetDateTime();

            if (time.HasValue)
            {
                TimeSpan? delta = null;
                if (lastTime.HasValue)
                {
                    delta = time.Value.Subtract(lastTime.Value);
                }
                
                lastTime = time;

                if (delta.HasValue)
                {
                    return delta.Value.TotalMinutes;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same as the ref overload but updates nothing; a null on either side gives 0, and a
        /// lastTime later than time gives a negative value.
        /// </summary>
        public double GetDeltaTime(DateTime? time, DateTime? lastTime)
        {
            if (time.HasValue)
            {
                TimeSpan? delta = null;
                if (lastTime.HasValue)
                {
                    delta = time.Value.Subtract(lastTime.Value);
                }

                if (delta.HasValue)
                {
                    return delta.Value.TotalMinutes;
                }
            }

            return 0;
        }

        /// <summary>
        /// Seeds lastTime on the first call and moves it to now only after more than
        /// waitTimeInMinute minutes, so repeated calls fire once per interval; with a wait of 5, a
        /// call 6 minutes after lastTime returns true and restarts the interval.
        /// </summary>
        public bool GetTimeOver(float waitTimeInMinute, ref DateTime? lastTime)
        {
            DateTime? time = GetDateTime();

            if (time.HasValue)
            {
                TimeSpan? delta = null;
                if (lastTime.HasValue)
                {
                    delta = time.Value.Subtract(lastTime.Value);
                }

                if (delta.HasValue)
                {
                    if (delta.Value.TotalMinutes > waitTimeInMinute)
                    {
                        lastTime = time;
                        return true;
                    }
                }
                else if (!lastTime.HasValue)
                {
                    lastTime = time;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Changes nothing; returns true only when both times exist and strictly more than
        /// waitTimeInMinute minutes separate them.
        /// </summary>
        public bool IsTimeOver(float waitTimeInMinute, DateTime? lastTime)
        {
            if (lastTime.HasValue)
            {
                DateTime? time = GetDateTime();

                if (time.HasValue)
                {
                    TimeSpan? delta = time.Value.Subtract(lastTime.Value);

                    if (delta.HasValue)
                    {
                        if (delta.Value.TotalMinutes > waitTimeInMinute)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public DateTime? GetDateTimeForWaitTime(float waitTimeInMinute, DateTime? startTime)
        {
            // A null start with a zero wait returns the current time.
            if (startTime == null && waitTimeInMinute == 0 )
            {
                return GetDateTime();
            }
            else if (waitTimeInMinute == 0)
            {
                // A zero wait with a start time returns the start unchanged.
                return startTime;
            }
            else if (startTime == null)
            {
                // Without a start time the deadline is counted from now, and it stays null if no
                // time is available.
                DateTime? time = GetDateTime();

                if (time != null)
                {
                    time = time.Value.AddMinutes(waitTimeInMinute);
                }

                return time;
            }
            else
            {
                return startTime.Value.AddMinutes(waitTimeInMinute);
            }
        }

        /// <summary>
        /// If the time left is positive.
        /// </summary>
        public bool IsDateTimeInTheFuture(DateTime? timeToCheck, DateTime? timeBase = null)
        {
            // A missing base means the current game time; if that is also unavailable, the method
            // returns false.
            if (!timeBase.HasValue)
            {
                timeBase = this.GetDateTime();
            }

            // Only strictly later times count, so a time equal to the base is not in the future.
            return timeBase.HasValue && timeToCheck.HasValue && DateTime.Compare(timeToCheck.Value, timeBase.Value) > 0;
        }

        public DateTime? GetLastKnownDateTime()
        {
            // Returns the raw server anchor without the stopwatch's elapsed time, and falls back
            // to the pause snapshot.
            if (dateTime != null)
            {
                return dateTime;
            }
            else
            {
                return previousDateTime;
            }
        }

        #endregion
        #endregion

        #region Debug

        private void Slower()
        {
            // Steps down 1 → 0.5 → 0 and stays at 0; larger factors drop by 60 but not below 1, so
            // 120 becomes 60 and 60 becomes 1.
            if (GetTimeFactor() == 1)
            {
                SetTimeFactor(0.5f);
            }
            else if (GetTimeFactor() == 0.5f)
            {
                SetTimeFactor(0);
            }
            else if (GetTimeFactor() == 0)
            {
                SetTimeFactor(0);
            }
            else
            {
                SetTimeFactor(Mathf.Max(GetTimeFactor() - 60, 1));
            }
        }

        private void Faster()
        {
            // Steps up 0 → 0.5 → 1 → 60, then by 60 each time; the +59 from 1 lands the factor on
            // a multiple of 60.
            if (GetTimeFactor() == 0)
            {
                SetTimeFactor(0.5f);
            }
            else if (GetTimeFactor() == 0.5)
            {
                SetTimeFactor(1);
            }
            else if (GetTimeFactor() == 1)
            {
                SetTimeFactor(Mathf.Max(GetTimeFactor() + 59, 1));
            }
            else
            {
                SetTimeFactor(Mathf.Max(GetTimeFactor() + 60, 1));
            }
        }

        public void OpenCloseTimeManagementUi()
        {
        }

        public void CloseTimeManagementUi()
        {
        }

        #endregion
    }
}
