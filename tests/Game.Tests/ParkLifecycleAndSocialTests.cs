/*
 * Plays each scenario through PlayerSession runs and checks the listing text they return. A second
 * Run on the same session starts the program again on the same save folder, which is how restarts
 * are tested. Scripts are built from the step arrays with Commands, and Count counts exact listing
 * lines. SecondDevice and the friends test give other sessions their own save folders but the
 * first one's server files, so saves made in one run reach another through that folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Start and park (restart, quit, exit, reload, auto-save and cloud save) and social (sign-in,
    // the choice of local or server save, friends, the leaderboards and their level lock), played
    // through the program; a second device or player shares the first one's server folder.
    public class ParkLifecycleAndSocialTests
    {
        // The park is entered and the first tutorial step is skipped (the back key, then yes).
        private static readonly string[] EnterAndSkipTutorial =
        {
            "frames 300", "back", "call GameDialogView(Clone) UI_AcceptButton", "frames 30"
        };

        // The first land plot costs 1,000 coins and adds 1,000 to the park value.
        private static readonly string[] BuyFirstPlot =
        {
            "call ParkExpansionIconMarker_1 UI_BuyButtonPressed", "frames 60"
        };

        /// <summary>
        /// This leaves the settings view open; tests that go on in the park close it with
        /// UI_CloseView.
        /// </summary>
        private static readonly string[] SignInWithFacebook =
        {
            "call MainHUDView(Clone) UI_OpenSettings", "frames 5",
            "call SettingsView(Clone) UI_ToggleFacebookStatus", "frames 200"
        };

        private static string[] Commands(params string[][] parts)
        {
            // The parts are joined in the order given.
            return parts.SelectMany(p => p).ToArray();
        }

        private static int Count(string output, string line)
        {
            // The line must match whole. Escape keeps brackets literal, the anchors with Multiline
            // pin the match to one line, and "\r?" allows Windows endings. For "[MainHUDView]"
            // this counts HUD headers, one per show while the park is on screen.
            return Regex.Matches(output, "^" + Regex.Escape(line) + "\r?$", RegexOptions.Multiline).Count;
        }

        // Another device of the same player: its own save folder, the same server.
        private static PlayerSession SecondDevice(PlayerSession first)
        {
            PlayerSession second = new PlayerSession();
            // Only the files at the top of the server folder are copied, into a new session's
            // folder that is created first so the copies have somewhere to go.
            string from = Path.Combine(first.saveDirectory, "server");
            string to = Path.Combine(second.saveDirectory, "server");
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            return second;
        }

        [Fact]
        public void RestartFindsTheSavedWalletAndPark()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The plot takes 1,000 of the 5,000 starting coins.
                string first = session.Run(Commands(EnterAndSkipTutorial, BuyFirstPlot, new[] { "show" }));
                Assert.Equal("4,000", PlayerSession.Shown(first, "MainHUDView", "softCashText"));

                // A second Run restarts the program on the same save folder.
                string second = session.Run("frames 300", "show");

                Assert.Equal("4,000", PlayerSession.Shown(second, "MainHUDView", "softCashText"));
                Assert.Equal("1,000", PlayerSession.Shown(second, "MainHUDView", "parkValueText"));
                // The skipped tutorial step was saved too, so it does not come back.
                Assert.DoesNotContain("[TutorialView]", second);
                Assert.DoesNotContain("Exception", first + second);
            }
        }

        [Fact]
        public void RestartBeforeTheFirstTutorialIsDoneStartsANewGame()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // A small card pack is bought before the tutorial step is skipped.
                session.Run("frames 300", "call shopButtonPrefab_CardPack_Small ConfirmPurchaseUI", "frames 5",
                    "call ShopDialogView(Clone) UI_AcceptButton", "frames 60");

                string second = session.Run("frames 300", "show");

                // The purchase was not kept: the new game has its full 5,000 coins and shows the
                // tutorial again.
                Assert.Equal("5,000", PlayerSession.Shown(second, "MainHUDView", "softCashText"));
                Assert.Contains("[TutorialView]", second);
            }
        }

        [Fact]
        public void ANewDeviceGetsTheParkBackFromTheCloudSave()
        {
            using (PlayerSession session = new PlayerSession())
            {
                session.Run(Commands(EnterAndSkipTutorial, BuyFirstPlot));
                // Deleting the local prefs file leaves only the server folder to restore the park
                // from.
                File.Delete(Path.Combine(session.saveDirectory, "playerprefs.json"));

                string output = session.Run("frames 300", "show");

                Assert.Equal("4,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
                Assert.Equal("1,000", PlayerSession.Shown(output, "MainHUDView", "parkValueText"));
            }
        }

        [Fact]
        public void TheQuitConfirmationClosesTheGameOnlyWhenAccepted()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The first back press opens the quit dialog, which is listed and declined; the
                // second back press leads to acceptance before the last show.
                string output = session.Run(Commands(EnterAndSkipTutorial, new[]
                {
                    "back", "frames 5", "show",
                    "call GameDialogView(Clone) UI_CloseButton", "frames 5", "show",
                    "back", "frames 5", "call GameDialogView(Clone) UI_AcceptButton", "frames 5", "show"
                }));

                Assert.Equal("Quit", PlayerSession.Shown(output, "GameDialogView", "titleText"));
                Assert.Equal("Do you want to quit the game?", PlayerSession.Shown(output, "GameDialogView", "messageText"));
                // Declining leaves the park on screen; accepting ends the program before the last show.
                Assert.Equal(2, Count(output, "[MainHUDView]"));
                // The dialog appears only in the first show, since declining removed it.
                Assert.Equal(1, Count(output, "[GameDialogView]"));
            }
        }

        [Fact]
        public void ExitingToTheMenuSavesThePark()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string exit = session.Run(Commands(EnterAndSkipTutorial, BuyFirstPlot, new[]
                {
                    "call MainHUDView(Clone) UI_OpenSettings", "frames 5",
                    "call SettingsView(Clone) UI_BackToDebugMenu", "frames 60", "show"
                }));

                Assert.Contains("SceneManager: loaded scene menu", exit);
                Assert.Contains("[MainMenuView]", exit);
                // After the menu scene loads, no HUD listing follows.
                Assert.DoesNotContain("[MainHUDView]", exit.Substring(exit.LastIndexOf("SceneManager: loaded scene menu")));
                Assert.DoesNotContain("Exception", exit);

                // The restart finds the plot bought before leaving.
                string restart = session.Run("frames 300", "show");

                Assert.Equal("4,000", PlayerSession.Shown(restart, "MainHUDView", "softCashText"));
                Assert.Equal("1,000", PlayerSession.Shown(restart, "MainHUDView", "parkValueText"));
            }
        }

        [Fact]
        public void FacebookSignInMovesTheGameToItsOwnAccountAndSignOutComesBack()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // There are four shows: settings before sign-in, after it, after pressing the
                // button again (which asks for confirmation), and after confirming.
                string output = session.Run(Commands(EnterAndSkipTutorial, new[] { "call MainHUDView(Clone) UI_OpenSettings", "frames 5", "show" },
                    SignInWithFacebook, new[]
                    {
                        "show",
                        "call SettingsView(Clone) UI_ToggleFacebookStatus", "frames 5", "show",
                        "call GameDialogView(Clone) UI_AcceptButton", "frames 200", "show"
                    }));

                // Each show lists one playfabID, and \S+ takes the id up to the first whitespace.
                string[] ids = Regex.Matches(output, "^  playfabID: (\\S+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
                // The lazy group stops before a Windows carriage return.
                string[] buttons = Regex.Matches(output, "^  facebookButtonText: (.+?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(4, ids.Length);
                // Signing in moves to a different id, and signing out returns to the first one.
                Assert.NotEqual(ids[0], ids[1]);
                Assert.Equal(ids[0], ids[3]);
                // The third show still reads Sign out, because the disconnect dialog is waiting.
                Assert.Equal(new[] { "Sign in", "Sign out", "Sign out", "Sign in" }, buttons);
                Assert.Equal("Disconnect from Facebook?", PlayerSession.Shown(output, "GameDialogView", "messageText"));
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void FacebookOnASecondDeviceOffersTheServerSaveAndReloadsTheParkIntoIt()
        {
            using (PlayerSession firstDevice = new PlayerSession())
            {
                // Signed in with Facebook on the first device, the plot is bought into the Facebook
                // account, which the next start uploads whole (with no error shown).
                firstDevice.Run(Commands(EnterAndSkipTutorial, SignInWithFacebook, new[] { "call SettingsView(Clone) UI_CloseView" }, BuyFirstPlot));
                // The restart uploads the account without showing any dialog.
                string restart = firstDevice.Run("frames 300", "show");
                Assert.Contains("[MainHUDView]", restart);
                Assert.DoesNotContain("[GameDialogView]", restart);

                using (PlayerSession secondDevice = SecondDevice(firstDevice))
                {
                    // The second device starts fresh, signs in, lists the merge choice, takes the
                    // server save and is listed again.
                    string output = secondDevice.Run(Commands(new[] { "frames 300", "show" }, SignInWithFacebook, new[]
                    {
                        "show", "call ProfileMergeOptionsView(Clone) UI_TakeServerSave", "frames 400", "show"
                    }));

                    // The merge view compares the new device's 5,000 coins with the 4,000 left in
                    // the account after the plot.
                    Assert.Equal("5,000", PlayerSession.Shown(output, "ProfileMergeOptionsView", "localCoins"));
                    Assert.Equal("4,000", PlayerSession.Shown(output, "ProfileMergeOptionsView", "serverCoins"));
                    // Taking the server save reloads through the menu scene, after which the HUD
                    // shows the account's coins and park value.
                    Assert.Contains("SceneManager: loaded scene menu", output);
                    Assert.Equal("4,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
                    Assert.Equal("1,000", PlayerSession.Shown(output, "MainHUDView", "parkValueText"));
                    Assert.DoesNotContain("Exception", output);
                }
            }
        }

        [Fact]
        public void FacebookFriendsShowEachOthersParkAndFromLevel5EachOtherOnTheLeaderboards()
        {
            using (PlayerSession alice = new PlayerSession())
            using (PlayerSession bob = new PlayerSession())
            using (PlayerSession carol = new PlayerSession())
            {
                // One server folder, inside Alice's save folder, is shared by all three players.
                string server = Path.Combine(alice.saveDirectory, "server");
                PlayerSession.RunAs("alice", "Alice", alice.saveDirectory, server, Commands(EnterAndSkipTutorial, SignInWithFacebook, new[] { "call SettingsView(Clone) UI_CloseView" }, BuyFirstPlot));
                // Alice's next start uploads the park she bought while signed in.
                PlayerSession.RunAs("alice", "Alice", alice.saveDirectory, server, "frames 300");

                // Bob lists his friends, opens Alice's profile, closes it and picks tab 1.
                string output = PlayerSession.RunAs("bob", "Bob", bob.saveDirectory, server, Commands(EnterAndSkipTutorial, SignInWithFacebook, new[]
                {
                    "call SettingsView(Clone) UI_CloseView", "frames 5",
                    "call MainHUDView(Clone) UI_ShowFacebookFriends", "frames 100", "show",
                    "click SocialFriendData(Clone)/socialFriendButtonGroup/socialFriendButtonParent/socialFriendButton", "frames 5", "show",
                    // Below level 5 the leaderboard tabs stay locked: the friends stay listed.
                    "call FriendProfileView(Clone) UI_Close", "frames 5",
                    "call SocialView(Clone) UI_OnFilterSelected 1", "frames 30", "show"
                }));

                Assert.Equal("Alice", PlayerSession.Shown(output, "SocialView", "nameText"));
                Assert.Equal("1,000", PlayerSession.Shown(output, "SocialView", "parkValueText"));
                Assert.Equal("Alice", PlayerSession.Shown(output, "FriendProfileView", "friendName"));
                Assert.Equal("1", PlayerSession.Shown(output, "FriendProfileView", "friendLevel"));
                Assert.Equal("1,000", PlayerSession.Shown(output, "FriendProfileView", "friendParkValue"));
                // The last SocialView listing, after tab 1, has no profile open and still lists
                // Alice, because the tab is locked below level 5.
                string afterTab = output.Substring(output.LastIndexOf("[SocialView]"));
                Assert.DoesNotContain("[FriendProfileView]", afterTab);
                Assert.Equal("Alice", PlayerSession.Shown(afterTab, "SocialView", "nameText"));

                // Alice plays on to level 5 or more. Carol then takes over her phone and signs in
                // with a Facebook account of her own, which gets the phone's progress: the two are
                // at one level.
                string played = PlayerSession.RunAs("alice", "Alice", alice.saveDirectory, server, Commands(new[] { "frames 300" }, PlayedDays.PlayDays(24), new[] { "frames 30", "show" }));
                string level = PlayerSession.Shown(played, "MainHUDView", "level");
                Assert.True(int.Parse(level) >= 5);
                Directory.CreateDirectory(carol.saveDirectory);
                // Only top-level files are copied, so the server subfolder is left in place and
                // all three keep using it.
                foreach (string file in Directory.GetFiles(alice.saveDirectory))
                {
                    File.Copy(file, Path.Combine(carol.saveDirectory, Path.GetFileName(file)));
                }

                // The global board is asked for, and the friends tab taken again before it comes.
                string boards = PlayerSession.RunAs("carol", "Carol", carol.saveDirectory, server, "frames 300",
                    "call MainHUDView(Clone) UI_ShowFacebookFriends", "frames 100", "show",
                    "call SocialView(Clone) UI_OnFilterSelected 1", "call SocialView(Clone) UI_OnFilterSelected 0", "frames 200", "show",
                    "call SocialView(Clone) UI_OnFilterSelected 1", "frames 200", "show",
                    "call SocialView(Clone) UI_OnFilterSelected 2", "frames 200", "show");

                // Windows endings are made plain, the text is split on the SocialView header, the
                // log before the first header is dropped, and the first two listings are cut to
                // their indented lines. Equal texts mean that taking the friends tab again before
                // the global board arrived left that tab as it was.
                string[] friendsTab = boards.Replace("\r\n", "\n").Split(new[] { "[SocialView]\n" }, System.StringSplitOptions.None).Skip(1).Take(2)
                    .Select(l => string.Join("\n", l.Split('\n').TakeWhile(x => x.StartsWith("  ")))).ToArray();
                Assert.Equal(friendsTab[0], friendsTab[1]);
                // Everything before the last SocialView header includes the tab 1 listing; the
                // rest is the tab 2 listing.
                string global = boards.Substring(0, boards.LastIndexOf("[SocialView]")).Replace("\r\n", "\n");
                string friends = boards.Substring(boards.LastIndexOf("[SocialView]")).Replace("\r\n", "\n");
                // Alice's park is worth less than the 10,000 the leaderboards count in.
                string alicesRow = "  nameText: Alice\n  levelNumberText: " + level + "\n  parkValueText: 0\n";
                Assert.Contains(alicesRow, global);
                Assert.Contains(alicesRow, friends);
                // Carol's name is read from the tab 2 listing.
                Assert.Equal("Carol", PlayerSession.Shown(friends, "SocialView", "nameText"));
                Assert.DoesNotContain("Exception", played + boards);
            }
        }
    }
}
