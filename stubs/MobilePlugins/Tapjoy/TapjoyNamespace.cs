// Stand-in for the Tapjoy SDK's namespace: src/ imports it (SocialGiftView.cs) but calls nothing in it, so it holds a single empty type and has no call to log.
namespace Tapjoy
{
    internal static class TapjoyNamespace
    {
    }
}
