using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Gifts between Facebook friends, played through the program: Bob sends Alice a card pack from
    // her profile; Alice finds it in the gifts list when she next enters the park, and claims it.
    // Both players have save folders of their own and share one server folder.
    public class GiftTests
    {
        private const string SendGift = "call FriendProfileView(Clone) UI_SendGift";
        private const string ClaimGift = "click GiftFriendData(Clone)/claimButtonGroup/claimButtonParent/claimButton";

        // The park is entered, the first tutorial step skipped and Facebook signed in.
        private static readonly string[] EnterWithFacebook =
        {
            "frames 300", "back", "call GameDialogView(Clone) UI_AcceptButton", "frames 30",
            "call MainHUDView(Clone) UI_OpenSettings", "frames 5",
            "call SettingsView(Clone) UI_ToggleFacebookStatus", "frames 200",
            "call SettingsView(Clone) UI_CloseView", "frames 5"
        };

        // From the friends list, the profile of the one friend (Alice) is opened.
        private static readonly string[] OpenFriendProfile =
        {
            "call MainHUDView(Clone) UI_ShowFacebookFriends", "frames 100",
            "click SocialFriendData(Clone)/socialFriendButtonGroup/socialFriendButtonParent/socialFriendButton", "frames 5"
        };

        // The game's own clock (TimeManager, its time travel) runs a day a second for a second and
        // a half of the machine's clock: a day and a half or more passes.
        private static readonly string[] ADayOrMorePasses =
        {
            "call TimeManager SetTimeFactor 86400", "wait 1.5", "call TimeManager SetTimeFactor 1", "frames 30"
        };

        private static string[] Commands(params string[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private static int Count(string output, string line)
        {
            return Regex.Matches(output, "^" + Regex.Escape(line) + "\r?$", RegexOptions.Multiline).Count;
        }

        // Alice and Bob are Facebook friends; Bob plays the given commands from Alice's profile.
        private static void BobSendsFromAlicesProfile(PlayerSession alice, PlayerSession bob, params string[] commands)
        {
            string server = Path.Combine(alice.saveDirectory, "server");
            PlayerSession.RunAs("alice", "Alice", alice.saveDirectory, server, EnterWithFacebook);
            PlayerSession.RunAs("bob", "Bob", bob.saveDirectory, server, Commands(EnterWithFacebook, OpenFriendProfile, commands));
        }

        private static string Alice(PlayerSession alice, params string[] commands)
        {
            return PlayerSession.RunAs("alice", "Alice", alice.saveDirectory, Path.Combine(alice.saveDirectory, "server"), commands);
        }

        [Fact]
        public void AFriendsPackWaitsInTheGiftsListAndOpensWhenClaimed()
        {
            using (PlayerSession alice = new PlayerSession())
            using (PlayerSession bob = new PlayerSession())
            {
                BobSendsFromAlicesProfile(alice, bob, SendGift, "frames 30");

                string output = Alice(alice, "frames 300", "show", ClaimGift, "frames 300", "show");

                Assert.Equal("Bob", PlayerSession.Shown(output, "SocialGiftView", "Name"));
                Assert.Equal("Friend Pack", PlayerSession.Shown(output, "SocialGiftView", "Amount"));
                Assert.Contains("cardPackOpeningType=Pack_Friend", output);
                Assert.Contains("giftSender=Bob", output);
                // The last gift claimed, the list closes and the park is back.
                string afterClaim = output.Substring(output.LastIndexOf("[UIParkEditorView]"));
                Assert.DoesNotContain("[SocialGiftView]", afterClaim);
                Assert.Contains("[MainHUDView]", afterClaim);
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void AGiftedFriendCanBeGiftedAgainOnlyOnceTheGiftingTimerHasPassed()
        {
            using (PlayerSession alice = new PlayerSession())
            using (PlayerSession bob = new PlayerSession())
            {
                // Sent, sent again at once (refused), and sent again a day or more later.
                BobSendsFromAlicesProfile(alice, bob, Commands(
                    new[] { SendGift, "frames 30", SendGift, "frames 30" }, ADayOrMorePasses, new[] { SendGift, "frames 30" }));

                string output = Alice(alice, "frames 300", "show");

                string giftsList = output.Substring(output.LastIndexOf("[SocialGiftView]"));
                Assert.Equal(2, Count(giftsList, "  Name: Bob"));
            }
        }

        [Fact]
        public void AClaimedGiftIsGoneFromTheServer()
        {
            using (PlayerSession alice = new PlayerSession())
            using (PlayerSession bob = new PlayerSession())
            {
                BobSendsFromAlicesProfile(alice, bob, SendGift, "frames 30");

                string claiming = Alice(alice, "frames 300", "show", ClaimGift, "frames 300");
                string nextStart = Alice(alice, "frames 300", "show");

                Assert.Contains("[SocialGiftView]", claiming);
                Assert.Contains("[MainHUDView]", nextStart);
                Assert.DoesNotContain("[SocialGiftView]", nextStart);
            }
        }
    }
}
