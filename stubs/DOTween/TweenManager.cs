// Stand-in for DOTween's tween manager and its runner component (DOTweenComponent): keeps the live tweens and advances them every frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent runner;

        internal static T Add<T>(T tween) where T : Tween
        {
            EnsureRunner();
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        // The runner is made on first use and survives scene loads, like DOTween's own.
        private static void EnsureRunner()
        {
            if (runner != null)
            {
                return;
            }
            GameObject go = new GameObject("[DOTween]");
            runner = go.AddComponent<DOTweenComponent>();
            Object.DontDestroyOnLoad(go);
        }

        internal static void Update(float deltaTime)
        {
            if (tweens.Count == 0)
            {
                return;
            }
            // Callbacks of finished tweens may start new tweens, so a snapshot is walked.
            Tween[] snapshot = tweens.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                if (!snapshot[i].Advance(deltaTime))
                {
                    tweens.Remove(snapshot[i]);
                }
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }
    }
}
