/*
 * Runs the program through PlayerSession with command lists and checks what its `show` listings
 * print. Most tests wait out the startup frames, skip the tutorial, then mix calls and clicks with
 * frame waits. They cut the output at a view's header to compare an earlier listing with a later
 * one, and read single elements with PlayerSession.Shown. Runs of one session share its save
 * folder, so a later run sees what an earlier one saved; the skip and coaster tests use this as a
 * restart. ReachLevel2 builds the command list that the level-up and challenge tests begin with.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Progression: the tutorial, the missions bubble, the achievements view and the challenge tab,
    // through the program as a player drives it.
    public class ProgressionTests
    {
        /// <summary>
        /// Each run first lets 300 frames pass before any player input.
        /// </summary>
        private const string Start = "frames 300";
        /// <summary>
        /// Passes `x` to Skip as it stands; unlike SkipButtonClick, no confirmation dialog is gone
        /// through in these tests.
        /// </summary>
        private const string SkipTutorial = "call TutorialView(Clone) Skip x";
        /// <summary>
        /// The same call opens the bubble and closes it again: the level-up and challenge tests
        /// call it a second time to close the bubble that ReachLevel2 opened.
        /// </summary>
        private const string OpenMissions = "call missionGroup OpenCloseBubble";

        // The first sequence walked by doing what each step asks. Screen points are those of the
        // host's camera: after the gift step the camera is back over the entrance; the
        // merry-go-round dragged from the menu to (160, 1470) is moved from (265, 1522) to
        // (114, 743), onto the spot marked for it beside the entrance, whose middle is seen at
        // (195, 801). At the path step the drags (620, 400)-(620, 1500) that move the camera
        // paint the entrance's path on up, clear of the ride; once the ride is built the camera
        // looks at it, and the path from it to the entrance's path runs from (737, 910) to
        // (999, 910), the spots beside the paths for the burger stand and the restrooms at
        // (784, 1053) and (1149, 1053).
        [Fact]
        public void TheFirstTutorialIsWalkedThroughByDoingWhatEachStepAsks()
        {
            // The same four drags serve twice: once at the look-around step and once at the path
            // step, where they also paint the path described above.
            string[] drags = { "drag 620 400 620 1500", "drag 620 400 620 1500", "drag 620 400 620 1500", "drag 620 400 620 1500" };
            // The first `show` comes straight after startup, so it holds the welcome text, the
            // first entry of the expected list below.
            System.Collections.Generic.List<string> commands = new System.Collections.Generic.List<string> { Start, "show", "call TutorialView(Clone) NextButtonClick", "frames 10", "show" };
            commands.AddRange(drags);
            // Pinches and twists come in opposite pairs (200 to 600 and back, +90 and -90), so
            // each step is done twice. Most steps send both a `click` on the button the tutorial
            // points at and a `call` of its handler.
            commands.AddRange(new[] { "frames 10", "show", "pinch 540 960 200 600", "pinch 540 960 600 200", "pinch 540 960 200 600", "pinch 540 960 600 200", "frames 10", "show",
                "twist 540 960 90", "twist 540 960 -90", "twist 540 960 90", "twist 540 960 -90", "frames 10", "show",
                "click dailyRewardButton", "call dailyRewardButton UI_DailyRewardButton", "frames 10", "show",
                "call CardOpeningParent UI_NextCard", "call CardOpeningParent UI_NextCard", "call CardOpeningParent UI_NextCard", "frames 10", "show",
                "click buildMenuButton", "call MainHUDView(Clone) UI_BuildButton", "frames 30", "show",
                "drag @peDataListElementPrefab_Flat_MerryGoRound 160 1470", "frames 10", "show", "drag 265 1522 114 743", "frames 60", "show",
                "click confirmButton", "frames 30", "show", "call TutorialView(Clone) NextButtonClick", "frames 10", "show",
                "click missionButton1", "call missionGroup Mission1Pressed", "frames 30", "show",
                "click terraformButton", "call MainHUDView(Clone) UI_TerraformButton", "frames 30", "show" });
            // Second use of the drags, now at the path step.
            commands.AddRange(drags);
            commands.AddRange(new[] { "frames 30", "show", "drag 737 910 999 910", "frames 30", "show", "click closeButton", "frames 30", "show",
                "call TutorialView(Clone) NextButtonClick", "frames 10", "show", "touch 540 960", "frames 30", "show",
                "click buildMenuButton", "call MainHUDView(Clone) UI_BuildButton", "frames 30",
                "call ParkEntitySelectionView(Clone) SetFilter Food", "call ParkEntitySelectionView(Clone) SetSubFilter Food_Resto", "frames 30", "show",
                "drag @peDataListElementPrefab_Resto_Burger 784 1053", "frames 60", "show", "click confirmButton", "frames 30", "show",
                "click buildMenuButton", "call MainHUDView(Clone) UI_BuildButton", "frames 30",
                "call ParkEntitySelectionView(Clone) SetFilter Utilities", "call ParkEntitySelectionView(Clone) SetSubFilter Utilities_Services", "frames 30", "show",
                "drag @peDataListElementPrefab_Utilities_Toilet 1149 1053", "frames 60", "show", "click confirmButton", "frames 30", "show",
                "call TutorialView(Clone) NextButtonClick", "frames 30", "show" });
            using (PlayerSession session = new PlayerSession())
            {
                string output = session.Run(commands.ToArray());
                // Each `show` prints one [UIParkEditorView] header, so splitting on it and
                // dropping the text before the first gives one piece per listing. The 26 `show`
                // commands give 26 pieces, matching the 26 entries expected below.
                string[] shows = output.Split(new[] { "[UIParkEditorView]" }, System.StringSplitOptions.None).Skip(1).ToArray();

                // The last entry is null because after the final Next the tutorial view is no
                // longer listed.
                Assert.Equal(new[] { "Welcome to your park! Let's build it together.", "Drag a finger to look around your park.",
                    "Pinch with two fingers to zoom in and out.", "Twist with two fingers to turn the view.", "Tap the gift to get your first cards.",
                    "Tap to see your new cards.", "Tap the build button to choose a ride for your park.", "Drag the merry-go-round into your park.",
                    "Move it onto the marked spot.", "Tap the check mark to build it.", "Missions give you rewards. You just finished one!",
                    "Tap the mission to claim your reward.", "Tap here to paint paths.", "Drag to move the camera to your merry-go-round.",
                    "Paint a path from the entrance to the merry-go-round.", "Tap here when you are done.",
                    "Visitors are riding! Your merry-go-round earned coins.", "Tap the merry-go-round to collect them.",
                    "Visitors get hungry. Tap here to build the burger stand.", "Drag the burger stand into your park.",
                    "Place it beside a path and tap the check mark.", "Visitors need restrooms too. Tap here.", "Drag the restrooms into your park.",
                    "Place them beside a path and tap the check mark.", "Well done! Your park is ready for visitors.", null },
                    shows.Select(l => PlayerSession.Shown(l, "TutorialView", "TutoText")));
                // The daily pack's button comes once the camera steps are done.
                Assert.Null(PlayerSession.Shown(shows[3], "MainHUDView", "counter"));
                // shows[3] is the listing that asks for the twist and shows[4] the one that asks
                // to tap the gift, so the button appears between these two.
                Assert.Equal("Open!", PlayerSession.Shown(shows[4], "MainHUDView", "counter"));
                // Read from the last listing, after both stands are built.
                Assert.Equal("4,750", PlayerSession.Shown(shows[shows.Length - 1], "MainHUDView", "softCashText"));
                // Lines starting with "! " are how the program reports a command it could not
                // handle, such as "! unknown command".
                Assert.DoesNotContain("\n! ", output);
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void SkippingTheTutorialAsksFirstAndThenEndsItForGood()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // Three runs in one session: in the first the skip dialog is closed, so the
                // tutorial must still be there.
                string cancelled = session.Run(Start, "call TutorialView(Clone) SkipButtonClick", "frames 5", "show",
                    "call GameDialogView(Clone) UI_CloseButton", "frames 5", "show");
                // The second run accepts the skip and waits 150 frames before listing.
                string accepted = session.Run(Start, "call TutorialView(Clone) SkipButtonClick", "frames 5",
                    "call GameDialogView(Clone) UI_AcceptButton", "frames 150", "show");
                // The third run only starts and lists; finding no TutorialView shows that the
                // accepted skip was saved and holds after a restart.
                string restarted = session.Run(Start, "show");

                Assert.Contains("[GameDialogView]", cancelled);
                Assert.NotNull(PlayerSession.Shown(cancelled, "TutorialView", "TutoText"));
                Assert.DoesNotContain("[TutorialView]", accepted);
                Assert.DoesNotContain("[TutorialView]", restarted);
            }
        }

        [Fact]
        public void MissionBubbleShowsTheTutorialMissionFirstAndTwoTimedMissions()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string closed = session.Run(Start, SkipTutorial, "frames 10", "show", OpenMissions, "frames 5", "show");
                // Everything from the last [MainHUDView] header on is the listing after the bubble
                // opened; the text before it is the listing with the bubble closed.
                string open = closed.Substring(closed.LastIndexOf("[MainHUDView]"));

                // With the bubble closed, the badge counts the three missions; it goes away once
                // the bubble is open.
                Assert.Equal("3", PlayerSession.Shown(closed.Substring(0, closed.LastIndexOf("[MainHUDView]")), "MainHUDView", "badgeText"));
                Assert.Null(PlayerSession.Shown(open, "MainHUDView", "badgeText"));
                Assert.Contains("  title: Missions", open);
                Assert.StartsWith("Place a ", PlayerSession.Shown(open, "MainHUDView", "missionText1"));
                Assert.Equal("0 / 1", PlayerSession.Shown(open, "MainHUDView", "barText1"));
                Assert.Equal("200", PlayerSession.Shown(open, "MainHUDView", "rewardText1"));
                // The tutorial mission has no timer, unlike slots 2 and 3.
                Assert.Null(PlayerSession.Shown(open, "MainHUDView", "missionTimer1"));
                for (int slot = 2; slot <= 3; slot++)
                {
                    Assert.False(string.IsNullOrEmpty(PlayerSession.Shown(open, "MainHUDView", "missionText" + slot)));
                    Assert.Equal("Complete for 5", PlayerSession.Shown(open, "MainHUDView", "missionRecyclePrice" + slot));
                    // The pattern accepts any time left from 23h 50m to 23h 59m.
                    Assert.Matches(@"^23h 5\dm left$", PlayerSession.Shown(open, "MainHUDView", "missionTimer" + slot));
                }
                Assert.DoesNotContain("Exception", closed);
            }
        }

        [Fact]
        public void SkippingAMissionCostsItsTicketsAndClaimingItGivesItsXp()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = session.Run(Start, SkipTutorial, "frames 10", OpenMissions, "frames 5",
                    "call missionGroup Recycle2Pressed", "frames 5", "show", "call missionGroup Mission2Pressed", "frames 30", "show");
                // The text before the last [MainHUDView] is the listing taken after the skip but
                // before the claim.
                string skipped = output.Substring(0, output.LastIndexOf("[MainHUDView]"));
                // Reads the XP reward of mission 2, for example "+12" gives 12, so the claim can
                // be checked against the XP bar.
                int xp = int.Parse(PlayerSession.Shown(skipped, "MainHUDView", "xpText2").TrimStart('+'));

                // 50 tickets at the start, as the next test shows, minus the skip price of 5 gives
                // 45.
                Assert.Equal("45", PlayerSession.Shown(skipped, "MainHUDView", "hardCashText"));
                Assert.Null(PlayerSession.Shown(skipped, "MainHUDView", "missionRecyclePrice2"));
                // The pattern requires both sides to be the same text, for example "3 / 3",
                // meaning the skip completed the mission.
                Assert.Matches(@"^(\S+) / \1$", PlayerSession.Shown(skipped, "MainHUDView", "barText2"));
                // Starting from XP 0, claiming adds exactly the mission's XP; the bar's target for
                // level 1 is 50.
                Assert.Equal("XP " + xp + "/50", PlayerSession.Shown(output, "MainHUDView", "xpText"));
                // The next mission is offered for a skip, unless the claimed reward (a pack) has
                // already completed it.
                Assert.True(PlayerSession.Shown(output, "MainHUDView", "missionRecyclePrice2") == "Complete for 5"
                    || System.Text.RegularExpressions.Regex.IsMatch(PlayerSession.Shown(output, "MainHUDView", "barText2"), @"^(\S+) / \1$"));
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void TheTutorialMissionCanNeitherBeSkippedNorClaimedBeforeItIsDone()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = session.Run(Start, SkipTutorial, "frames 10", OpenMissions, "frames 5",
                    "call missionGroup Recycle1Pressed", "frames 5", "call missionGroup Mission1Pressed", "frames 5", "show");

                // Nothing was spent or earned: the tickets stay at 50, the XP at 0 and the
                // progress at 0 / 1, and the same mission stays in slot 1.
                Assert.Equal("50", PlayerSession.Shown(output, "MainHUDView", "hardCashText"));
                Assert.Equal("XP 0/50", PlayerSession.Shown(output, "MainHUDView", "xpText"));
                Assert.Equal("0 / 1", PlayerSession.Shown(output, "MainHUDView", "barText1"));
                Assert.StartsWith("Place a ", PlayerSession.Shown(output, "MainHUDView", "missionText1"));
            }
        }

        [Fact]
        public void AchievementsViewListsTheParkTabAndTheCoasterTab()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = session.Run(Start, SkipTutorial, "frames 10", "call MainHUDView(Clone) UI_OpenAchievements", "frames 10", "show",
                    "call AchievementsView(Clone) OnFilterSelected Coaster", "frames 5", "show");
                // The first listing shows the park tab and the last one the coaster tab after the
                // filter was switched.
                string park = output.Substring(0, output.LastIndexOf("[AchievementsView]"));
                string coaster = output.Substring(output.LastIndexOf("[AchievementsView]"));

                // Park achievements are listed as titles, and the first one's progress is read
                // through progressText below.
                Assert.Contains("  title: Earn 1,000 coins", park);
                Assert.Contains("  title: Spend 1,000 coins", park);
                Assert.Equal("0 / 1,000", PlayerSession.Shown(park, "AchievementsView", "progressText"));
                Assert.DoesNotContain("Build a coaster", park);
                Assert.Equal("Build a coaster with excitement 20", PlayerSession.Shown(coaster, "AchievementsView", "title"));
                Assert.Equal("0 / 20", PlayerSession.Shown(coaster, "AchievementsView", "progressText"));
                Assert.DoesNotContain("Earn 1,000 coins", coaster);
            }
        }

        // The test run of a closed loop gives excitement 24; after a restart the coaster tab still
        // shows the excitement achievement reached and the build menu lists its statue as owned.
        [Fact]
        public void TestedCoasterReachesTheExcitementAchievementAndUnlocksItsStatue()
        {
            // Session set up by CoasterTests so that the coaster can be built; its save folder
            // carries the result into the second run.
            using (PlayerSession session = CoasterTests.WithWoodenParts())
            {
                // First run: build the coaster, run the test for 300 frames, leave the test mode
                // and give it 100 frames.
                string tested = session.Run(CoasterTests.Commands(CoasterTests.BuildWoodenCoaster, System.Linq.Enumerable.SelectMany(CoasterTests.LoopDrags, CoasterTests.DragEndNode),
                    new[] { "call CoasterBuilderHUDView(Clone) UI_TestButton", "frames 300", "call CoasterBuilderHUDView(Clone) UI_ExitRunTestButton", "frames 100" }));
                string restarted = session.Run(Start, "call MainHUDView(Clone) UI_OpenAchievements", "frames 10",
                    "call AchievementsView(Clone) OnFilterSelected Coaster", "frames 5", "show", "call AchievementsView(Clone) UI_CloseView", "frames 10",
                    "call MainHUDView(Clone) UI_BuildButton", "frames 30", "call ParkEntitySelectionView(Clone) SetFilter Decorations",
                    "call ParkEntitySelectionView(Clone) SetSubFilter Deco_Nature", "frames 30", "show");
                // Takes the text from the statue's card on, so the IndexOf below finds that card's
                // collection line and not the line of a card listed before it.
                string statue = restarted.Substring(restarted.LastIndexOf("  cardName: Thrill statue"));

                // Cut before the build-menu listing, so Shown reads the coaster tab of the
                // achievements view. The run gave excitement 24, but the test expects 20 / 20,
                // with progress shown only up to the goal.
                Assert.Equal("20 / 20", PlayerSession.Shown(restarted.Substring(0, restarted.LastIndexOf("[ParkEntitySelectionView]")), "AchievementsView", "progressText"));
                Assert.StartsWith("  collection: Statue unlocked", statue.Substring(statue.IndexOf("  collection: ")));
                Assert.DoesNotContain("Exception", tested + restarted);
            }
        }

        // Five missions skipped and claimed (each gives 10 XP or more) take the player to level 2;
        // a pack reward's ceremony is tapped through.
        private static string[] ReachLevel2(params string[] then)
        {
            // The tutorial is skipped and the bubble left open, so the five claims below go
            // through slot 2.
            System.Collections.Generic.List<string> commands = new System.Collections.Generic.List<string> { Start, SkipTutorial, "frames 10", OpenMissions, "frames 5" };
            for (int i = 0; i < 5; i++)
            {
                // Each round skips mission 2 for 5 tickets and claims it. Five rounds cost 25 of
                // the 50 starting tickets, and at 10 XP or more each they give at least 5 × 10 =
                // 50 XP, the bar's target for level 1.
                commands.AddRange(new[] { "call missionGroup Recycle2Pressed", "frames 5", "call missionGroup Mission2Pressed", "frames 5" });
                // Fourteen taps, as in PlayedDays, step through a pack's cards when the reward is
                // a pack.
                for (int card = 0; card < 14; card++)
                {
                    commands.Add("call CardOpeningParent UI_NextCard");
                }
            }
            commands.AddRange(then);
            return commands.ToArray();
        }

        [Fact]
        public void LevelUpIsCelebratedOnceTheMissionsBubbleIsClosed()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The extra commands list once with the bubble still open, then close it with the
                // second OpenCloseBubble and list again.
                string output = session.Run(ReachLevel2("frames 60", "show", OpenMissions, "frames 60", "show"));
                // The text before the last [UIParkEditorView] holds only the first listing: the
                // level is already 2 there, but no level-up screen has been shown yet.
                string bubbleOpen = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));

                Assert.Equal("2", PlayerSession.Shown(bubbleOpen, "MainHUDView", "level"));
                Assert.DoesNotContain("[LevelUpView]", bubbleOpen);
                // Shown takes the last listing, which comes after the bubble was closed.
                Assert.Equal("2", PlayerSession.Shown(output, "LevelUpView", "levelText"));
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void ReachingTheChallengeLevelAnnouncesTheChallengeAndItsTabShowsIt()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // A mission's ticket reward may have started the ticket-pack tutorial: it is skipped.
                // The land tutorial that the level brings is read before the challenge is announced,
                // and the challenge's tutorial opens its tab.
                string output = session.Run(ReachLevel2(SkipTutorial, OpenMissions, "frames 60", "call LevelUpView(Clone) UI_Close", "frames 1900",
                    "call TutorialView(Clone) NextButtonClick", "frames 10", "show", "call AnnouncementView(Clone) UI_CloseButton", "frames 10",
                    "call TutorialView(Clone) NextButtonClick", "frames 10", "show"));
                // The first listing is taken while the announcement is open; the last one after it
                // was closed and the challenge tutorial moved on.
                string announced = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
                string tab = output.Substring(output.LastIndexOf("[UIParkEditorView]"));

                Assert.Contains("[AnnouncementView]", announced);
                Assert.DoesNotContain("[AnnouncementView]", tab);
                // Accepts any one of the four combinations of coaster type and feature.
                Assert.Matches(@"  title: Build a (wooden|metal) coaster with a (drop|loop)\n", tab);
                // The time left shows as days and hours, for example "6d 23h".
                Assert.Matches(@"^\dd \d+h$", PlayerSession.Shown(tab, "MainHUDView", "remaining"));
                Assert.Contains("  xpText: +50\n", tab);
                // At level 2 the lock line is gone from the tab; below that level it reads "Reach
                // level 2 to take part", as the next test checks.
                Assert.Null(PlayerSession.Shown(tab, "MainHUDView", "lvlRequired"));
                Assert.Equal("Build a coaster that meets these goals before the time runs out.", PlayerSession.Shown(tab, "TutorialView", "TutoText"));
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void ChallengeTabIsLockedBelowItsLevel()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // Tab 1 is the challenge tab. The player is still at level 1 because the tutorial
                // was skipped and nothing was claimed.
                string output = session.Run(Start, SkipTutorial, "frames 10", OpenMissions, "frames 5", "call missionGroup SelectTab 1", "frames 5", "show");

                Assert.Contains("  title: Coaster challenge", output);
                Assert.Equal("Reach level 2 to take part", PlayerSession.Shown(output, "MainHUDView", "lvlRequired"));
                // With the challenge tab selected, no mission slot is listed.
                Assert.Null(PlayerSession.Shown(output, "MainHUDView", "missionText1"));
            }
        }
    }
}
