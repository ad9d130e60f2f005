/*
 * Buffers player save data in a private and a public dictionary and uploads both through
 * SocialPlatformsManager when ConnectionManager reports a connection. Other code queues data with
 * PrepareToSaveGame. Uploads happen on SaveGame, on pause or focus loss, on destruction and on
 * ParkExited. A repeating coroutine also uploads from the moment a ParkEntered game-state event
 * arrives. Each upload sends copies of the buffers and then empties them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Utils;
using UnityEngine;

namespace Evrivik.RCTM.Social
{
    public class SocialManager : MonoBehaviour, IEventObserver
    {
        /// <summary>
        /// Pending data keyed by save key, split by the IsPrivate flag of PrepareToSaveGame, and
        /// emptied after each upload.
        /// </summary>
        private Dictionary<string, string> playfabPublicData = new Dictionary<string, string>();
        private Dictionary<string, string> playfabPrivateData = new Dictionary<string, string>();

        public bool shouldSaveGame = false;
        /// <summary>
        /// The running periodic check, kept so it can be stopped; null when none is running.
        /// </summary>
        private IEnumerator internetConnectionCheckCoroutine;

        #region MonoBehaviour methods

        public void Awake()
        {
            EventSystem.Register(this, typeof(GameStateEvent));
        }

        /// <summary>
        /// Unregisters, stops the periodic check and runs the pause path, so pending data is
        /// uploaded before the object goes away.
        /// </summary>
        public void OnDestroy()
        {
            EventSystem.Unregister(this, typeof(GameStateEvent));
            StopInternetCheckCoroutine();
            OnApplicationPause(true);
        }

        /// <summary>
        /// Losing focus is treated as a pause and triggers a save; regaining focus does nothing
        /// because the pause path acts only on true.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            OnApplicationPause(!hasFocus);
        }

        #endregion

        #region Monobehvaiour paters method

        /// <summary>
        /// Saves without a new connection check, relying on whatever ConnectionManager last
        /// reported.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus && SocialPlatformsManager.Instance.CanSaveGame())
            {
                SocialPlatformsManager.Instance.SavePlayerBasicInfo();
                RunSaveGameDirectly();
            }
        }

        #endregion

        #region Save methods

        /// <summary>
        /// Queues data into the private or public buffer and marks a save as pending.
        /// </summary>
        public void PrepareToSaveGame(StringBuilder userKey, StringBuilder userData, bool IsPrivate = false)
        {
            SaveFileUtils.AddPackagesToDictionary((IsPrivate) ? playfabPrivateData : playfabPublicData, userKey, userData, SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED, true);
            shouldSaveGame = true;
        }

        public void ClearSaveData()
        {
            playfabPublicData.Clear();
            playfabPrivateData.Clear();
            shouldSaveGame = false;
        }

        public void SaveGame(Action callbackAction = null)
        {
            if (callbackAction == null)
            {
                CoroutineRunner.RunCoroutine(RunSaveGame());
            }
            else
            {
                CoroutineRunner.RunCoroutine(RunSaveGame(callbackAction));
            }
        }

        /// <summary>
        /// Starts a connection check and waits frame by frame until it finishes, so the save uses a
        /// fresh result.
        /// </summary>
        private IEnumerator RunSaveGame(Action callbackAction = null)
        {
            ConnectionManager.StartCheckForInternetConnection("popup__social__retry_connection__message");
            while (!ConnectionManager.checkingDone)
            {
                yield return null;
            }
            RunSaveGameDirectly(callbackAction);
        }

        /// <summary>
        /// Without a connection nothing is sent, and the buffers stay filled for the next attempt.
        /// </summary>
        private void RunSaveGameDirectly(Action callbackAction = null)
        {
            if (ConnectionManager.hasInternetConnection)
            {
                // Copies are needed because ClearSaveData runs right after the hand-off; passing
                // the buffers themselves would empty the data given to UploadInBatches. Key true
                // holds private data, false public data.
                Dictionary<bool, Dictionary<string, string>> dataToSave = new Dictionary<bool, Dictionary<string, string>>();
                dataToSave[true] = new Dictionary<string, string>(playfabPrivateData);
                dataToSave[false] = new Dictionary<string, string>(playfabPublicData);

                SocialPlatformsManager.Instance.UploadInBatches(dataToSave, callbackAction);
                ClearSaveData();
            }
        }

        #endregion

        #region Events methods

        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    case GameStateEvent.ParkEntered:
                        StartInternetCheckCoroutine();
                        break;
                }
            }
        }

        public void ParkExited()
        {
            StopInternetCheckCoroutine();
            OnApplicationPause(true);
        }

        #endregion

        #region Internet check methods

        /// <summary>
        /// Stops any earlier loop first, so repeated ParkEntered events leave only one running.
        /// </summary>
        void StartInternetCheckCoroutine()
        {
            StopInternetCheckCoroutine();
            internetConnectionCheckCoroutine = CheckInternetConnectionAndSave();
            CoroutineRunner.RunCoroutine(internetConnectionCheckCoroutine);
        }

        void StopInternetCheckCoroutine()
        {
            if (internetConnectionCheckCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(internetConnectionCheckCoroutine);
                internetConnectionCheckCoroutine = null;
            }
        }

        /// <summary>
        /// While connected, it saves and then waits the configured interval; 5 minutes, for
        /// example, gives 300 seconds. It then rechecks the connection, polling once a second until
        /// done, and repeats. When offline it skips both the save and the long wait, so checks run
        /// back to back. Both waits are created once and reused.
        /// </summary>
        IEnumerator CheckInternetConnectionAndSave()
        {
            float secondsToWait = SimulationParameters.GetInternetConnectionCheckTimeInMinutes() * 60;
            var waitForParameterSecondsInstance = new WaitForSeconds(secondsToWait);
            var waitFor1SecondInstance = new WaitForSeconds(1);

            while (true)
            {
                if (ConnectionManager.hasInternetConnection)
                {
                    SocialPlatformsManager.Instance.SavePlayerBasicInfo();
                    SaveGame();

                    yield return waitForParameterSecondsInstance;
                }
                ConnectionManager.StartCheckForInternetConnection("popup__social__retry_connection__message");
                while (!ConnectionManager.checkingDone)
                {
                    yield return waitFor1SecondInstance;
                }

            }
        }

        #endregion

    }
}
