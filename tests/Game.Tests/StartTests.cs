/*
 * Runs a fresh player session for 300 frames and checks that the main HUD shows the starting
 * wallet (5,000 soft cash, 50 hard cash) and level 1, with no exception in the output.
 */
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartEntersTheParkWithTheMainHudShowingTheStartingWallet()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = session.Run("frames 300", "show");

                Assert.Contains("[MainHUDView]", output);
                // Coins are shown with a thousands separator.
                Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
                Assert.Equal("50", PlayerSession.Shown(output, "MainHUDView", "hardCashText"));
                Assert.Equal("1", PlayerSession.Shown(output, "MainHUDView", "level"));
                Assert.DoesNotContain("Exception", output);
            }
        }
    }
}
