// Stand-in for DG.Tweening.Ease: the easing curves the game uses (OutQuad is DOTween's default).
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        OutSine
    }

    internal static class EaseCurves
    {
        // Maps the linear progress t (0..1) to the eased progress.
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutSine:
                    return (float)Math.Sin(t * (Math.PI * 0.5));
                case Ease.OutQuad:
                default:
                    return -t * (t - 2f);
            }
        }
    }
}
