// Stand-in machinery for the PlayFab SDK's request pump (not SDK API): a MonoBehaviour on its own object, made on first use and kept across scenes, that answers queued requests on a later frame than the one they were made in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayFab.Internal
{
    internal class CallbackRunner : MonoBehaviour
    {
        private struct PendingRequest
        {
            public Action Answer;
            public int MadeOnFrame;
        }

        private static readonly Queue<PendingRequest> pending = new Queue<PendingRequest>();
        private static CallbackRunner runner;

        public static void Enqueue(Action answer)
        {
            EnsureRunner();
            pending.Enqueue(new PendingRequest { Answer = answer, MadeOnFrame = Time.frameCount });
        }

        private static void EnsureRunner()
        {
            // A destroyed runner compares equal to null, so a new one takes over the queue.
            if (runner == null)
            {
                var host = new GameObject("PlayFabCallbackRunner");
                UnityEngine.Object.DontDestroyOnLoad(host);
                runner = host.AddComponent<CallbackRunner>();
            }
        }

        private void Update()
        {
            if (runner != this)
            {
                return;
            }

            // A request is answered on a frame after the one it was made in; requests made by
            // callbacks wait for the next frame.
            int frame = Time.frameCount;
            while (pending.Count > 0 && pending.Peek().MadeOnFrame < frame)
            {
                PendingRequest next = pending.Dequeue();
                try
                {
                    next.Answer();
                }
                catch (Exception e)
                {
                    Debug.LogError("PlayFab: a callback threw: " + e);
                }
            }
        }
    }
}
