using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The jobs that wait on the game's clock: tap to collect a ride's or the entrance's earnings,
    // repair a ride that broke down, the daily free pack once a day and the video pack after it.
    // The clock is sped up with the game's own time-management hook (TimeManager.SetTimeFactor)
    // and set back to real time before the player taps, since a sped-up clock also speeds the
    // engine's time and turns a tap into a hold. The clock counts the machine's time, so the
    // program waits a span of it (`wait`): at least factor x span of game time passes, a little
    // more on a slow machine. Each span is chosen well clear of the next thing the clock brings:
    // 0.5 s at 3600 is 30 minutes (a ride's store of 200 fills in 100 at 120 an hour, the tap
    // collects from 20 coins, and the ride breaks 120 minutes after its store is full); 1 s at
    // 36000 is 10 hours (the ride has broken down); 1 s at 7200 is 2 hours (the video pack comes
    // after an hour, the next daily pack after a day).
    public class TimedJobsTests
    {
        // The first tutorial skipped, the first daily claim (the tutorial pack), the
        // merry-go-round built and confirmed, and a path painted from the entrance to it (see
        // ParkEditingTests): visitors come, and the ride, seen at (618, 1736), earns 120 an hour.
        private static readonly string[] RideWithVisitors =
        {
            "frames 300",
            "call TutorialView(Clone) SkipButtonClick",
            "frames 5",
            "call GameDialogView(Clone) UI_AcceptButton",
            "frames 5",
            "call dailyRewardButton UI_DailyRewardButton",
            "frames 400",
            "call MainHUDView(Clone) UI_BuildButton",
            "frames 30",
            "call peDataListElementPrefab_Flat_MerryGoRound UI_ButtonTapped",
            "frames 30",
            "call ParkEntityInfoView(Clone) UI_BuildButtonClick",
            "frames 30",
            "click confirmButton",
            "frames 10",
            "drag 540 400 540 1500",
            "call MainHUDView(Clone) UI_TerraformButton",
            "frames 20",
            "drag 597 1180 581 1680",
            "call TerraformToolSelectionHUDView(Clone) UI_CloseButton",
            "frames 200"
        };

        // Hours pass: the ride's store fills, and two hours later the ride breaks down. The
        // tutorial step that tells of it is read through.
        private static readonly string[] RideBreaksDown =
        {
            "call TimeManager SetTimeFactor 36000",
            "wait 1",
            "call TimeManager SetTimeFactor 1",
            "frames 40",
            "show"
        };

        private static readonly string[] ReadTutorialStep =
        {
            "call TutorialView(Clone) NextButtonClick",
            "frames 10"
        };

        private const string TapRide = "touch 618 1736";
        private const string TapEntrance = "touch 602 1011";

        private static string Play(params string[][] parts)
        {
            using (PlayerSession session = new PlayerSession())
            {
                return session.Run(parts.SelectMany(p => p).ToArray());
            }
        }

        private static string[] Do(params string[] commands)
        {
            return commands;
        }

        // The outputs of each `show`, in order.
        private static string[] Listings(string output)
        {
            return output.Replace("\r", "").Split(new[] { "[UIParkEditorView]\n" }, System.StringSplitOptions.None).Skip(1).ToArray();
        }

        private static int Coins(string listing)
        {
            return int.Parse(PlayerSession.Shown(listing, "MainHUDView", "softCashText").Replace(",", ""));
        }

        [Fact]
        public void TappingARideCollectsWhatItsStoreEarnedIntoTheWallet()
        {
            string output = Play(RideWithVisitors, Do(
                TapRide,
                "frames 5",
                "show",
                "call TimeManager SetTimeFactor 3600",
                "wait 0.5",
                "call TimeManager SetTimeFactor 1",
                "frames 130",
                "show",
                TapRide,
                "frames 40",
                "show"));

            string[] shows = Listings(output);
            // An empty store collects nothing: the tap selects the ride instead. The store is read
            // after the ride has credited its earnings at real time (every 3 seconds) and the panel
            // has shown them (every second), so the tap collects what was read (a credit at real
            // time in between may add a coin).
            Assert.Equal("0 / 200", PlayerSession.Shown(shows[0], "InfoPanelView", "storageText"));
            Assert.Equal(4700, Coins(shows[0]));
            int stored = int.Parse(PlayerSession.Shown(shows[1], "InfoPanelView", "storageText").Split(' ')[0]);
            Assert.InRange(stored, 20, 200);
            Assert.InRange(Coins(shows[2]), 4700 + stored, 4701 + stored);
            Assert.DoesNotContain("[InfoPanelView]", shows[2]);
            Assert.DoesNotContain("Exception", output);
        }

        // A new park's entrance earns from its first session: its store fills while the clock runs
        // an hour or more, and a tap collects it (read as the ride's store above).
        [Fact]
        public void ANewParksEntranceFillsInItsFirstSessionAndATapCollectsIt()
        {
            string output = Play(RideWithVisitors, Do(
                TapEntrance,
                "frames 5",
                "show",
                "call TimeManager SetTimeFactor 3600",
                "wait 1",
                "call TimeManager SetTimeFactor 1",
                "frames 130",
                "show",
                TapEntrance,
                "frames 40",
                "show"));

            string[] shows = Listings(output);
            Assert.Equal("Park Entrance", PlayerSession.Shown(shows[0], "InfoPanelView", "titleText"));
            Assert.StartsWith("0 / ", PlayerSession.Shown(shows[0], "InfoPanelView", "storageText"));
            int[] store = PlayerSession.Shown(shows[1], "InfoPanelView", "storageText").Split(" / ").Select(int.Parse).ToArray();
            Assert.InRange(store[0], 1, store[1]);
            Assert.InRange(Coins(shows[2]), 4700 + store[0], 4701 + store[0]);
            Assert.DoesNotContain("Exception", output);
        }

        // A broken ride's store, full to its storage, is collected by the first tap, made while the
        // tutorial step asks for it; the next tap sends the mechanic, and the ride takes visitors
        // again.
        [Fact]
        public void ARideThatBrokeDownIsRepairedWithATapAndRunsAgain()
        {
            string output = Play(RideWithVisitors, Do(TapRide, "frames 5"), RideBreaksDown, Do(
                TapRide,
                "frames 40",
                "show",
                TapRide,
                "frames 200",
                TapRide,
                "frames 40",
                "show"));

            string[] shows = Listings(output);
            Assert.Equal("A ride broke down! Tap it to send a mechanic.", PlayerSession.Shown(shows[0], "TutorialView", "TutoText"));
            Assert.Equal("0", PlayerSession.Shown(shows[0], "InfoPanelView", "cashFlowText"));
            Assert.Equal("200 / 200", PlayerSession.Shown(shows[0], "InfoPanelView", "storageText"));
            Assert.Equal(4900, Coins(shows[1]));
            Assert.Contains("building_repair repairedBuildingId=Flat_MerryGoRound", shows[1]);
            Assert.DoesNotContain("[TutorialView]", shows[1]);
            Assert.Equal("120", PlayerSession.Shown(shows[2], "InfoPanelView", "cashFlowText"));
            Assert.Equal(4900, Coins(shows[2]));
            Assert.DoesNotContain("Exception", output);
        }

        // Hours that pass while the ride is broken fill nothing: the tap after them finds an empty
        // store and repairs the ride; earnings count again from the repair.
        [Fact]
        public void ABrokenRideEarnsNothingUntilItIsRepaired()
        {
            string output = Play(RideWithVisitors, RideBreaksDown, ReadTutorialStep, Do(
                TapRide,
                "frames 40",
                "call TimeManager SetTimeFactor 36000",
                "wait 0.5",
                "call TimeManager SetTimeFactor 1",
                "frames 40",
                TapRide,
                "frames 40",
                "show",
                "call TimeManager SetTimeFactor 3600",
                "wait 0.5",
                "call TimeManager SetTimeFactor 1",
                "frames 40",
                TapRide,
                "frames 40",
                "show"));

            string[] shows = Listings(output);
            Assert.Contains("building_repair", shows[0]);
            Assert.Equal(4900, Coins(shows[1]));
            Assert.True(Coins(shows[2]) > 4900);
        }

        // The park is saved with the ride broken and its store full: after a restart (the camera
        // back where it starts, the ride seen at (662, 1053)) the ride is still broken, and its
        // store still holds what it earned.
        [Fact]
        public void ABrokenRideAndItsFullStoreAreKeptAcrossARestart()
        {
            using (PlayerSession session = new PlayerSession())
            {
                session.Run(RideWithVisitors.Concat(RideBreaksDown).ToArray());
                string output = session.Run("frames 300", "show", "call TutorialView(Clone) NextButtonClick", "frames 10",
                    "touch 662 1053", "frames 40", "show", "touch 662 1053", "frames 40");

                string[] shows = Listings(output);
                Assert.Equal("A ride broke down! Tap it to send a mechanic.", PlayerSession.Shown(shows[0], "TutorialView", "TutoText"));
                Assert.Equal(4900, Coins(shows[1]));
                Assert.Contains("building_repair repairedBuildingId=Flat_MerryGoRound", shows[1]);
            }
        }

        // The daily pack is claimed once a day: a second press while the button counts down is
        // refused and gives nothing; a day later the button opens the next daily pack.
        [Fact]
        public void ASecondDailyPressOnTheSameDayIsRefusedAndTheNextDaysClaimWorks()
        {
            string output = Play(RideWithVisitors.Take(7).ToArray(), Do(
                "call dailyRewardButton UI_DailyRewardButton",
                "frames 40",
                "show",
                "call TimeManager SetTimeFactor 86400",
                "wait 1.5",
                "call TimeManager SetTimeFactor 1",
                "frames 40",
                "show",
                "call dailyRewardButton UI_DailyRewardButton",
                "frames 400",
                "show"));

            string[] shows = Listings(output);
            Assert.Contains("! call: dailyRewardButton is not interactable", output);
            Assert.DoesNotContain("[GameDialogView]", shows[0]);
            Assert.Equal("Open!", PlayerSession.Shown(shows[1], "MainHUDView", "counter"));
            Assert.Single(output.Split('\n'), l => l.Contains("cardPackOpeningType=Pack_Daily"));
            Assert.Contains("cardPackOpeningType=Pack_Daily", shows[1]);
            Assert.DoesNotContain("Exception", output);
        }

        // The video pack is offered an hour after the daily claim; once watched, the button counts
        // down to the next daily pack instead.
        [Fact]
        public void AnHourAfterTheDailyPackAWatchedVideoGivesAFreePack()
        {
            string output = Play(RideWithVisitors.Take(7).ToArray(), Do(
                "frames 40",
                "show",
                "call TimeManager SetTimeFactor 7200",
                "wait 1",
                "call TimeManager SetTimeFactor 1",
                "frames 40",
                "show",
                "call dailyRewardButton UI_DailyRewardButton",
                "frames 5",
                "show",
                "call GameDialogView(Clone) UI_AcceptButton",
                "frames 300",
                "show"));

            string[] shows = Listings(output);
            Assert.Matches(@"^[0-5]?\dm \d+s$", PlayerSession.Shown(shows[0], "MainHUDView", "counter"));
            Assert.Equal("Watch", PlayerSession.Shown(shows[1], "MainHUDView", "counter"));
            Assert.Equal("Watch a video to get a free card pack?", PlayerSession.Shown(shows[2], "GameDialogView", "messageText"));
            Assert.Contains("cardPackOpeningType=Pack_Daily", output);
            Assert.Matches(@"^\d+h \d+m$", PlayerSession.Shown(shows[3], "MainHUDView", "counter"));
            Assert.DoesNotContain("Exception", output);
        }
    }
}
