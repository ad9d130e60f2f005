/*
 * Plays the park editor through scripted commands and checks the text listing each `show` command
 * prints. Each test joins named command arrays (Start, BuildMerryGoRound) with literal ones from
 * Do, and Play runs them in order in a new PlayerSession. The helpers read that output as lines: a
 * listing begins with the "[UIParkEditorView]" header, each view is a bracketed header line, and
 * each element is an indented "  name: value" line. Many tests cut the output at the last
 * "[UIParkEditorView]" to tell the state before the final `show` from the state after it.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Park editing through the running program: the build menu and its cards, placing, moving,
    // selling, terraforming, the entrance, land plots and the camera. Screen points are those of
    // the park's tiles through the host's camera: the merry-go-round built from the menu stands
    // at the screen's middle tiles, seen at (662, 1053); dragged from there to (1020, 1053), it
    // moves three tiles to the right, clear of where it stood, and is seen at (906, 1053). After
    // the drag (540, 400)-(540, 1500) pans the camera, the ride is seen at (618, 1736), the
    // entrance at (602, 1011), and the column from the entrance's row up to the ride runs from
    // (597, 1180) to (581, 1680).
    public class ParkEditingTests
    {
        // The first tutorial skipped, then the first daily claim: the tutorial pack
        // (merry-go-round, burger stand, restrooms, one of each).
        private static readonly string[] Start =
        {
            "frames 300",
            "call TutorialView(Clone) SkipButtonClick",
            "frames 5",
            "call GameDialogView(Clone) UI_AcceptButton",
            "frames 5",
            "call dailyRewardButton UI_DailyRewardButton",
            "frames 400"
        };

        /// <summary>
        /// Leaves the merry-go-round in placement at the screen's middle tiles without confirming
        /// it; tests follow with confirmButton or cancelButton. The 300 cost is paid on confirm:
        /// 5,000 becomes 4,700, and two confirmed builds leave 4,400.
        /// </summary>
        private static readonly string[] BuildMerryGoRound =
        {
            "call MainHUDView(Clone) UI_BuildButton",
            "frames 30",
            "call peDataListElementPrefab_Flat_MerryGoRound UI_ButtonTapped",
            "frames 30",
            "call ParkEntityInfoView(Clone) UI_BuildButtonClick",
            "frames 30"
        };

        /// <summary>
        /// The parts are flattened in the order given, so Play(Start, BuildMerryGoRound, Do(...))
        /// runs the start commands first.
        /// </summary>
        private static string Play(params string[][] parts)
        {
            // Each call gets its own session, disposed once the run returns, so no test sees
            // another's play.
            using (PlayerSession session = new PlayerSession())
            {
                // The whole printed output of the run comes back as one string for the assertions.
                return session.Run(parts.SelectMany(p => p).ToArray());
            }
        }

        /// <summary>
        /// Only wraps literal commands in an array, so they can sit among the named arrays in
        /// Play's params string[][].
        /// </summary>
        private static string[] Do(params string[] commands)
        {
            return commands;
        }

        // The views listed by the last `show`.
        private static string[] LastShownViews(string output)
        {
            // Lines has already dropped '\r', so the exact header comparison below works with
            // either line ending.
            string[] lines = Lines(output);
            // Scans back from the last line; if no "[UIParkEditorView]" exists, start ends at -1.
            int start = lines.Length - 1;
            while (start >= 0 && lines[start] != "[UIParkEditorView]")
            {
                start--;
            }
            // Skip(-1) skips nothing, so without a listing header every view header in the output
            // is returned. Analytics headers are left out. For example, "[UIParkEditorView]",
            // "[MainHUDView]", "  softCashText: 5,000", "[InfoPanelView]" gives the three
            // bracketed lines.
            return lines.Skip(start).Where(l => l.StartsWith("[") && l.EndsWith("]") && !l.StartsWith("[Analytics")).ToArray();
        }

        // The lines of the last listing of a view, up to the next view; a text of several lines
        // stays within it.
        private static string[] ViewBlock(string output, string view)
        {
            // Callers that want an earlier listing pass the output cut before the last
            // "[UIParkEditorView]", so the match lands in that earlier listing.
            string[] lines = Lines(output);
            // The exact header is found by its last occurrence, which belongs to the latest
            // listing that contains this view.
            int start = System.Array.LastIndexOf(lines, "[" + view + "]");
            if (start < 0)
            {
                // An absent view gives an empty block, so Text returns null and Contains
                // assertions fail rather than throw.
                return new string[0];
            }
            // The block stops at the next line starting with "[". A continuation line of a
            // multi-line text stays in the block unless it begins with a bracket.
            return lines.Skip(start + 1).TakeWhile(l => !l.StartsWith("[")).ToArray();
        }

        /// <summary>
        /// Reads an element's value from the latest listing of the view, or null when the view or
        /// the element is missing.
        /// </summary>
        private static string Text(string output, string view, string element)
        {
            // The prefix includes the colon and space, so "cost" cannot match a longer name such
            // as "costText".
            string line = ViewBlock(output, view).FirstOrDefault(l => l.StartsWith("  " + element + ": "));
            // Skips the two spaces, the name, the colon and the space: for "  cost: 300", 4 + 4 =
            // 8 characters, which leaves "300".
            return line == null ? null : line.Substring(element.Length + 4);
        }

        private static string[] Lines(string output)
        {
            // Splitting on '\n' alone and trimming a trailing '\r' makes Windows and Unix line
            // endings give the same lines.
            return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        [Fact]
        public void TappingAnOwnedCardInTheBuildMenuShowsItsDetails()
        {
            // Tapping the card (UI_ButtonTapped) opens its details; it is not a build.
            string output = Play(Start, Do(
                "call MainHUDView(Clone) UI_BuildButton",
                "frames 30",
                "call peDataListElementPrefab_Flat_MerryGoRound UI_ButtonTapped",
                "frames 30",
                "show"));

            Assert.Equal("Merry-go-round", Text(output, "ParkEntityDataButton", "cardName"));
            Assert.Equal("1 / 2", Text(output, "ParkEntityDataButton", "amount"));
            Assert.Equal("300", Text(output, "ParkEntityDataButton", "cost"));
            // Once the details open, the card list is no longer listed.
            Assert.DoesNotContain("[ParkEntitySelectionView]", LastShownViews(output));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void ChoosingACategoryShowsOnlyItsCards()
        {
            string output = Play(Start, Do(
                "call MainHUDView(Clone) UI_BuildButton",
                "frames 30",
                "call peMainFilterButtons_Food UI_ButtonTapped",
                "frames 30",
                "show",
                "call peMainFilterButtons_Rides UI_ButtonTapped",
                "frames 30",
                "show"));

            // The output up to the final listing holds the Food filter's list; the whole output's
            // last block is the Rides filter's list.
            string[] food = ViewBlock(output.Substring(0, output.LastIndexOf("[UIParkEditorView]")), "ParkEntitySelectionView");
            Assert.Contains("  cardName: Burger stand", food);
            Assert.Contains("  cardName: Pizza stand", food);
            Assert.DoesNotContain("  cardName: Merry-go-round", food);
            string[] rides = ViewBlock(output, "ParkEntitySelectionView");
            Assert.Contains("  cardName: Merry-go-round", rides);
            Assert.DoesNotContain("  cardName: Burger stand", rides);
        }

        // The coaster tutorial's parts granted: the wooden coaster category, the coaster filter's
        // first, lists its nine cards, the parts after the coaster's own group too.
        [Fact]
        public void TheCoasterCategoryListsEveryPartOfItsType()
        {
            // Start is not used here. The coaster tutorial's pack is granted, its cards are
            // stepped through five times, and then the tutorial is skipped.
            string output = Play(Do(
                "frames 300",
                "call TutorialView(Clone) GivePackTutorial07",
                "call CardOpeningParent UI_NextCard", "call CardOpeningParent UI_NextCard", "call CardOpeningParent UI_NextCard",
                "call CardOpeningParent UI_NextCard", "call CardOpeningParent UI_NextCard",
                "call TutorialView(Clone) SkipButtonClick",
                "call GameDialogView(Clone) UI_AcceptButton",
                "frames 30",
                "call MainHUDView(Clone) UI_BuildButton",
                "frames 30",
                "call peMainFilterButtons_Coaster UI_ButtonTapped",
                "frames 30",
                "show"));

            // Counts the card lines in the last card list; nine are expected.
            Assert.Equal(9, ViewBlock(output, "ParkEntitySelectionView").Count(l => l.StartsWith("  cardName: ")));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void ALockedCardTellsThePlayerItIsLockedAndBuildsNothing()
        {
            // Calls the build action of the locked Teacups card directly from the menu.
            string output = Play(Start, Do(
                "call MainHUDView(Clone) UI_BuildButton",
                "frames 30",
                "call peDataListElementPrefab_Flat_Teacups UI_BuildButtonClick",
                "frames 10",
                "show"));

            Assert.Equal("This card is locked.", PlayerSession.Shown(output, "SimpleMessageWindowView", "messageText"));
            // Cash stays at the starting 5,000, so nothing was paid or built.
            Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
        }

        [Fact]
        public void UpgradingACardWithTooFewCopiesChangesNothing()
        {
            // The upgrade is pressed with the amount at "1 / 2".
            string output = Play(Start, Do(
                "call MainHUDView(Clone) UI_BuildButton",
                "frames 30",
                "call peDataListElementPrefab_Flat_MerryGoRound UI_ButtonTapped",
                "frames 30",
                "call ParkEntityInfoView(Clone) UI_UpgradeButtonClick",
                "frames 60",
                "show"));

            // Amount, level and cash all stay as they were before the upgrade.
            Assert.Equal("1 / 2", Text(output, "ParkEntityDataButton", "amount"));
            Assert.Equal("1", Text(output, "ParkEntityDataButton", "level"));
            Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
        }

        [Fact]
        public void BuildingAndConfirmingPlacesTheRideForItsCost()
        {
            // After the confirm, touching (662, 1053), where the ride stands, opens its panel.
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "touch 662 1053",
                "frames 5",
                "show"));

            // 5,000 minus the 300 card cost shown in the build menu.
            Assert.Equal("4,700", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
            Assert.Equal("Merry-go-round 1", PlayerSession.Shown(output, "InfoPanelView", "titleText"));
            // No path leads to the ride yet, so it has no visitors.
            Assert.Equal("0 / 8", PlayerSession.Shown(output, "InfoPanelView", "visitorsText"));
            Assert.DoesNotContain("Exception", output);
        }

        // The panel covers the HUD: back closes the panel alone, and the next back is the HUD's.
        [Fact]
        public void BackOnARidesPanelClosesOnlyThePanel()
        {
            // Two backs, each followed by its own `show`.
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "touch 662 1053",
                "frames 5",
                "back",
                "frames 5",
                "show",
                "back",
                "frames 5",
                "show"));

            // The listing before the last one was taken after the first back.
            string closed = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.DoesNotContain("[InfoPanelView]", LastShownViews(closed));
            Assert.DoesNotContain("[GameDialogView]", LastShownViews(closed));
            Assert.Contains("[MainHUDView]", LastShownViews(closed));
            // The second back reaches the HUD, which asks about quitting.
            Assert.Equal("Quit", PlayerSession.Shown(output, "GameDialogView", "titleText"));
        }

        [Fact]
        public void DraggingACardOntoAFreeTileStartsItsPlacementThere()
        {
            // The card is dropped on (700, 1300), so placement starts there instead of at the
            // middle tiles.
            string output = Play(Start, Do(
                "call MainHUDView(Clone) UI_BuildButton",
                "frames 30",
                "drag @peDataListElementPrefab_Flat_MerryGoRound 700 1300",
                "click confirmButton",
                "frames 10",
                "touch 662 1053",
                "frames 5",
                "show",
                "touch 700 1300",
                "frames 5",
                "show"));

            // Touching the middle tiles opened no panel, so the ride was not placed there.
            string atTheMiddle = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.DoesNotContain("[InfoPanelView]", LastShownViews(atTheMiddle));
            Assert.Equal("Merry-go-round 1", PlayerSession.Shown(output, "InfoPanelView", "titleText"));
            // Only one build was paid: 5,000 - 300.
            Assert.Equal("4,700", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
        }

        [Fact]
        public void ANewRideOverAnotherCannotBeConfirmedUntilDraggedClear()
        {
            // The first ride is confirmed at the middle tiles; the second build starts on the same
            // tiles, and its first confirm is pressed there.
            string output = Play(Start, BuildMerryGoRound, Do("click confirmButton", "frames 10"), BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "show",
                "drag 662 1053 1020 1053",
                "click confirmButton",
                "frames 10",
                "show"));

            // The listing after the refused confirm still lacks the HUD, so placement was still
            // open.
            string refused = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.DoesNotContain("[MainHUDView]", LastShownViews(refused));
            // After the drag three tiles to the right the confirm succeeds, and both rides are
            // paid: 5,000 - 2 × 300.
            Assert.Equal("4,400", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
        }

        [Fact]
        public void CancellingABuildCostsNothingAndLeavesNoRide()
        {
            // The first `show` is taken while placing, before the cancel.
            string output = Play(Start, BuildMerryGoRound, Do(
                "show",
                "click cancelButton",
                "frames 10",
                "touch 662 1053",
                "frames 5",
                "show"));

            // While placing, the HUD is not listed; after the cancel it is.
            string placing = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.DoesNotContain("[MainHUDView]", LastShownViews(placing));
            Assert.Contains("[MainHUDView]", LastShownViews(output));
            // Nothing was paid, and touching the middle opens no panel, so no ride was left.
            Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
            Assert.DoesNotContain("[InfoPanelView]", LastShownViews(output));
        }

        [Fact]
        public void HoldingARidePicksItUpToMoveAndRotateForFree()
        {
            // A hold picks the ride up; it is dragged three tiles to the right and rotated, so
            // afterwards it is seen at (906, 1053).
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "hold 662 1053",
                "drag 662 1053 1020 1053",
                "click rotateButton",
                "click confirmButton",
                "frames 10",
                "touch 662 1053",
                "frames 5",
                "show",
                "touch 906 1053",
                "frames 5",
                "show"));

            // The old tiles no longer open a panel; the new point does.
            string before = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.DoesNotContain("[InfoPanelView]", LastShownViews(before));
            Assert.Equal("Merry-go-round 1", PlayerSession.Shown(output, "InfoPanelView", "titleText"));
            // Cash shows only the first build's 300, so the move and the rotation were free.
            Assert.Equal("4,700", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
        }

        [Fact]
        public void SellingAPickedUpRideRefundsItAndRemovesIt()
        {
            // The ride is sold while picked up and before any confirm.
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "hold 662 1053",
                "click sellButton",
                "frames 10",
                "touch 662 1053",
                "frames 5",
                "show"));

            // The 300 comes back, giving the starting 5,000, and the tiles no longer hold a ride.
            Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
            Assert.DoesNotContain("[InfoPanelView]", LastShownViews(output));
        }

        // A path painted from the entrance to the ride brings visitors in; the entrance's panel
        // then shows them and the ticket price, which the player raises.
        [Fact]
        public void APathFromTheEntranceBringsVisitorsAndTheTicketPriceCanBeRaised()
        {
            // The camera is panned first so that the entrance and the ride are both on screen. The
            // terraform drag paints the column between them, and 200 frames let visitors arrive
            // before the entrance is touched.
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "drag 540 400 540 1500",
                "call MainHUDView(Clone) UI_TerraformButton",
                "frames 20",
                "drag 597 1180 581 1680",
                "call TerraformToolSelectionHUDView(Clone) UI_CloseButton",
                "frames 200",
                "touch 602 1011",
                "frames 5",
                "show",
                "click priceUpButton",
                "frames 5",
                "show"));

            Assert.Equal("Park Entrance", PlayerSession.Shown(output, "InfoPanelView", "titleText"));
            Assert.NotEqual("0 / 8", PlayerSession.Shown(output, "InfoPanelView", "visitorsText"));
            // The price before the raise is checked over the whole output. '\r' is removed so the
            // "\n" in the match works under either line ending.
            Assert.Contains("  priceText: 10\n", output.Replace("\r", ""));
            // One press of priceUpButton raises 10 to 11.
            Assert.Equal("11", PlayerSession.Shown(output, "InfoPanelView", "priceText"));
        }

        // Paths are painted with a drag from the entrance's row to the ride; grass painted over
        // them takes them away again.
        [Fact]
        public void APaintedPathBringsVisitorsToTheRideAndGrassOverItStopsItsEarnings()
        {
            // The same path is painted, the ride's panel is read, and then grass is painted along
            // the same drag and the panel read again.
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "drag 540 400 540 1500",
                "call MainHUDView(Clone) UI_TerraformButton",
                "frames 20",
                "drag 597 1180 581 1680",
                "call TerraformToolSelectionHUDView(Clone) UI_CloseButton",
                "frames 200",
                "touch 618 1736",
                "frames 5",
                "show",
                "call MainHUDView(Clone) UI_TerraformButton",
                "frames 20",
                "call TerraformToolSelectionHUDView(Clone) UI_GrassTool",
                "drag 597 1180 581 1680",
                "call TerraformToolSelectionHUDView(Clone) UI_CloseButton",
                "frames 200",
                "touch 618 1736",
                "frames 5",
                "show"));

            // The listing before the last shows the ride with the path still in place.
            string withPath = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.Equal("6 / 8", PlayerSession.Shown(withPath, "InfoPanelView", "visitorsText"));
            Assert.Equal("120", PlayerSession.Shown(withPath, "InfoPanelView", "cashFlowText"));
            // With grass over the path, the ride earns nothing.
            Assert.Equal("0", PlayerSession.Shown(output, "InfoPanelView", "cashFlowText"));
        }

        // Zoomed out, the top of the screen shows ground beyond the park's grid.
        [Fact]
        public void PaintingFencesBeyondTheParksEdgeLeavesTheToolOpen()
        {
            // The fingers close from 800 to 100 around the middle, zooming out, and the fence tool
            // is then used along y = 20, beyond the grid.
            string output = Play(Start, Do(
                "pinch 540 960 800 100",
                "frames 30",
                "call MainHUDView(Clone) UI_TerraformButton",
                "frames 20",
                "call TerraformToolSelectionHUDView(Clone) UI_FenceTool",
                "touch 540 20",
                "frames 5",
                "drag 100 20 1000 20",
                "frames 5",
                "show"));

            // The terraform editor is still listed, and the run raised no exception.
            Assert.Contains("[TerraformEditorView]", LastShownViews(output));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void BuyingALandPlotBesideTheParkTakesItsCost()
        {
            // Plot 1 is bought first; plot 3 is then refused for the player's level.
            string output = Play(Start, Do(
                "call ParkExpansionIconMarker_1 UI_BuyButtonPressed",
                "frames 10",
                "call ParkExpansionIconMarker_3 UI_BuyButtonPressed",
                "frames 10",
                "show"));

            // Only plot 1's price left the 5,000: 1,000 of it.
            Assert.Equal("4,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
            Assert.Equal("You need a higher level to buy this land.", PlayerSession.Shown(output, "SimpleMessageWindowView", "messageText"));
        }

        // The camera zooms and turns about the screen's middle: spreading two fingers brings the
        // ride under (900, 1053), closing them takes it away; a quarter turn takes the ride from
        // under (662, 1053), turning back brings it.
        [Fact]
        public void PinchingZoomsAndTwistingTurnsTheViewAndBothGoBack()
        {
            // Four touches, each followed by `show`: after zooming in, after zooming back out,
            // after a quarter turn, and after turning back.
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "pinch 540 960 100 900",
                "frames 30",
                "touch 900 1053",
                "frames 5",
                "show",
                "pinch 540 960 900 100",
                "frames 30",
                "touch 900 1053",
                "frames 5",
                "show",
                "twist 540 960 90",
                "frames 30",
                "touch 662 1053",
                "frames 5",
                "show",
                "twist 540 960 -90",
                "frames 30",
                "touch 662 1053",
                "frames 5",
                "show"));

            // Splitting on the listing header and dropping the text before the first one gives one
            // piece per `show`, in order.
            string[] shows = output.Split(new[] { "[UIParkEditorView]" }, System.StringSplitOptions.None).Skip(1).ToArray();
            // Shown yields null where no panel was opened, so the two middle touches found no
            // ride.
            Assert.Equal(new[] { "Merry-go-round 1", null, null, "Merry-go-round 1" }, shows.Select(l => PlayerSession.Shown(l, "InfoPanelView", "titleText")));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void DraggingTheParkPansTheCamera()
        {
            // Dragging from (540, 400) to (540, 1500) pans the camera, moving the ride from (662,
            // 1053) to (618, 1736).
            string output = Play(Start, BuildMerryGoRound, Do(
                "click confirmButton",
                "frames 10",
                "drag 540 400 540 1500",
                "touch 662 1053",
                "frames 5",
                "show",
                "touch 618 1736",
                "frames 5",
                "show"));

            // Before the last listing, the ride's old screen point opened no panel.
            string before = output.Substring(0, output.LastIndexOf("[UIParkEditorView]"));
            Assert.DoesNotContain("[InfoPanelView]", LastShownViews(before));
            Assert.Equal("Merry-go-round 1", PlayerSession.Shown(output, "InfoPanelView", "titleText"));
        }
    }
}
