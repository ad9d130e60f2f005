// The host side of the engine stand-in (not engine API): player/ and the tests run frames, give touches and the back key, and raise pause, focus and quit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        // The UI object the finger is on, set by the host; the UI raycast reports it.
        public static GameObject pointerTarget;

        // Set by Application.Quit: the host ends its loop.
        public static bool quitRequested;

        // Called with a scene's name when it loads, after the old scene's objects are gone: scenes are not written,
        // so the host makes the objects the scene would hold.
        public static Action<string> buildScene;

        // Every error and exception logged since the last Reset.
        public static readonly List<string> errors = new List<string>();

        static bool quitSent;

        public static void RunFrame(float deltaSeconds = 1f / 30f)
        {
            SceneRuntime.RunFrame(deltaSeconds);
            if (quitRequested)
            {
                Quit();
            }
        }


        // Queues one frame with a single finger (id 0) at position in the given phase.
        public static void QueueTouch(Vector2 position, TouchPhase phase)
        {
            Input.Queue(new[] { new Touch { fingerId = 0, position = position, phase = phase } });
        }

        // Queues one frame with two fingers (ids 0 and 1), each in its own phase.
        public static void QueueTouch(Vector2 first, TouchPhase firstPhase, Vector2 second, TouchPhase secondPhase)
        {
            Input.Queue(new[] { new Touch { fingerId = 0, position = first, phase = firstPhase }, new Touch { fingerId = 1, position = second, phase = secondPhase } });
        }


        // The back key, pressed during the next frame.
        public static void PressBack()
        {
            Input.QueueBack();
        }

        public static void Pause(bool paused)
        {
            SceneRuntime.Broadcast("OnApplicationPause", paused);
        }

        public static void Focus(bool focused)
        {
            SceneRuntime.Broadcast("OnApplicationFocus", focused);
        }

        // Ends the game as the engine does: OnApplicationQuit once, then the host's loop stops (Application.Quit ends up here after its frame).
        public static void Quit()
        {
            quitRequested = true;
            if (!quitSent)
            {
                quitSent = true;
                SceneRuntime.Broadcast("OnApplicationQuit", null);
            }
        }

        // Destroys every object and clears the engine's state so a fresh game can start in the same process.
        public static void Reset()
        {
            SceneRuntime.Reset();
            Coroutines.Reset();
            Messages.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.ClearCache();
            UnityEngine.SceneManagement.SceneManager.Reset();
            pointerTarget = null;
            quitRequested = false;
            quitSent = false;
            errors.Clear();
        }
    }
}
