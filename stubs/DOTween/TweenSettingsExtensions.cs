// Stand-in for DG.Tweening.TweenSettingsExtensions: the chained settings the game calls.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.easeType = ease;
            }
            return t;
        }
    }
}
