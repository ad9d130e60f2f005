// Stand-in machinery for the mobile plug-ins (not a plug-in API): a hidden object that runs their answers on a later frame, as the native side would.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class MobilePluginsRunner : MonoBehaviour
{
    private struct Pending
    {
        public int frame;
        public Action action;
    }

    private static MobilePluginsRunner runner;

    private readonly Queue<Pending> pending = new Queue<Pending>();

    /// <summary>
    /// Runs the action in the Update of a frame after the current one.
    /// </summary>
    public static void Schedule(Action action)
    {
        if (runner == null)
        {
            GameObject host = new GameObject("MobilePluginsRunner");
            UnityEngine.Object.DontDestroyOnLoad(host);
            runner = host.AddComponent<MobilePluginsRunner>();
        }

        runner.pending.Enqueue(new Pending { frame = Time.frameCount, action = action });
    }

    private void Update()
    {
        // Answers queued during this frame, including those queued by the answers run here,
        // wait for the next one.
        int now = Time.frameCount;
        while (pending.Count > 0 && pending.Peek().frame < now)
        {
            pending.Dequeue().action();
        }
    }
}
