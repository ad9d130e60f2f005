/*
 * Drives the game through text commands to test coaster building. One shared play-through from a
 * fresh save reaches the coaster tutorial, and most tests then start a session on a file copy of
 * that save. A test joins command lists with Commands, runs them in a PlayerSession and reads
 * texts out of the printed view listings with PlayerSession.Shown. The shared lists
 * (BuildWoodenCoaster, DragEndNode, Validate) assume the screen the earlier list leaves: the
 * builder open on the new coaster's station, with its end node at the screen's centre.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    public class CoasterTests
    {
        // The coaster tutorial comes at level 6, or at level 4 once packs have brought the wooden
        // coaster's parts; it gives the parts the player lacks and the coins to place the coaster.
        // It is reached once per test run from a fresh save, by looking at the screen after each
        // move as a player does: days are played (those of PlayDays from the second on, so that no
        // merry-go-round stands where a coaster is placed) until the tutorial comes; its intro and
        // parts step are read on, the pack's cards tapped through and the rest of it skipped; any
        // other tutorial is skipped and any other screen closed. Each test starts from a copy.
        private static readonly Lazy<PlayerSession> played = new Lazy<PlayerSession>(PlayToTheCoasterParts);

        /// <summary>
        /// Builds the one session that every WithWoodenParts copy is taken from. The callback turns
        /// each printed output into the next commands. The server folder lies under the save
        /// directory, so it is copied along with the save.
        /// </summary>
        private static PlayerSession PlayToTheCoasterParts()
        {
            PlayerSession session = new PlayerSession();
            // The session outlives every test that copies it, so it is disposed only when the test
            // process exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => session.Dispose();
            int days = 0, turns = 0;
            bool given = false;
            PlayerSession.RunTurns(session.saveDirectory, Path.Combine(session.saveDirectory, "server"), printed =>
            {
                string tutorial = PlayerSession.Shown(printed, "TutorialView", "TutoText");
                string[] turn;
                if (given)
                {
                    // Once the build-step tutorial has been skipped, the callback answers null for
                    // every later output and asks for no more commands.
                    return null;
                }
                else if (++turns > 400)
                {
                    // After 400 turns without the tutorial, the play-through fails with the days
                    // played and the last output. The given check comes first, so the cap never
                    // ends a run that succeeded.
                    throw new InvalidOperationException("No coaster parts after " + days + " days:\n" + printed);
                }
                else if (printed == "")
                {
                    // The first call has no output yet, so the game is left 300 frames to start
                    // before anything is read.
                    turn = new[] { "frames 300" };
                }
                else if (printed.Contains("[GameDialogView]"))
                {
                    // Dialogs and level-up screens are checked ahead of the tutorial texts, so one
                    // that is open together with a tutorial is closed first.
                    turn = new[] { "call GameDialogView(Clone) UI_CloseButton" };
                }
                else if (printed.Contains("[LevelUpView]"))
                {
                    turn = new[] { "call LevelUpView(Clone) UI_Close" };
                }
                else if (tutorial == "You can build roller coasters now!")
                {
                    turn = new[] { "call TutorialView(Clone) NextButtonClick" };
                }
                else if (tutorial == "A coaster needs its parts: track, station, train and brakes. Here are the parts of a wooden coaster.")
                {
                    // The parts step is read on; after 30 frames, five next-card taps go through
                    // the pack's cards.
                    turn = new[] { "call TutorialView(Clone) NextButtonClick", "frames 30" }.Concat(Enumerable.Repeat("call CardOpeningParent UI_NextCard", 5)).ToArray();
                }
                else if (printed.Contains("[TutorialView]"))
                {
                    // Any other tutorial is skipped and its confirmation dialog accepted. When the
                    // skipped one is the build-button step, the parts have been given and the next
                    // call ends the play-through.
                    given = tutorial == "Tap the build button and find the wooden coaster.";
                    turn = new[] { "call TutorialView(Clone) SkipButtonClick", "call GameDialogView(Clone) UI_AcceptButton" };
                }
                else if (printed.Contains("[AnnouncementView]"))
                {
                    turn = new[] { "call AnnouncementView(Clone) UI_CloseButton" };
                }
                else
                {
                    // With no screen open, a day is played; days counts from 1 and is also
                    // reported if the turn cap is hit.
                    turn = PlayedDays.PlayDay(++days);
                }
                // Each turn ends with 60 frames and a show, so the next call's output lists the
                // screens then open; closing a dialog, for example, sends close, frames 60, show.
                return turn.Concat(new[] { "frames 60", "show" }).ToArray();
            });
            return session;
        }

        // A player with the wooden coaster's parts: a session on a copy of the played save and server.
        internal static PlayerSession WithWoodenParts()
        {
            PlayerSession session = new PlayerSession();
            // Reading played.Value runs the play-through on first use only, and Lazy's default
            // mode makes tests that ask at once wait for that one run. Every file, the server
            // folder's included, is copied under the same relative path, so each test changes only
            // its own copy.
            foreach (string file in Directory.GetFiles(played.Value.saveDirectory, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(session.saveDirectory, Path.GetRelativePath(played.Value.saveDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return session;
        }

        /// <summary>
        /// Opens the build menu, narrows it to wooden coasters and presses build on the wooden
        /// coaster's entry. Without the parts this stops at a dialog; with them it goes on to
        /// placement.
        /// </summary>
        private static readonly string[] PickWoodenCoaster =
        {
            "call MainHUDView(Clone) UI_BuildButton", "frames 30",
            "call ParkEntitySelectionView(Clone) SetFilter Coaster",
            "call ParkEntitySelectionView(Clone) SetSubFilter Coaster_Wooden", "frames 10",
            "call peDataListElementPrefab_Wooden_BYO UI_BuildButtonClick", "frames 30"
        };

        /// <summary>
        /// Waits out the start, picks the wooden coaster and confirms its place, leaving the
        /// builder open on its station at 40 of 400 m.
        /// </summary>
        internal static readonly string[] BuildWoodenCoaster =
            new[] { "frames 300" }.Concat(PickWoodenCoaster).Concat(new[] { "call ParkEditorHUDView(Clone) UI_ConfirmButton", "frames 30" }).ToArray();

        // Drags of the track's end node (the camera follows it to the screen's centre) that lay a loop
        // back onto the station's first point.
        internal static readonly string[] LoopDrags =
        {
            "1061 960", "723 960", "623 960", "590 960", "553 1276", "558 1132", "563 1009", "198 977", "125 977",
            "149 977", "125 977", "76 977", "466 977", "502 120", "522 909", "938 935", "690 960"
        };

        /// <summary>
        /// Validation is given 200 frames before the next command.
        /// </summary>
        private static readonly string[] Validate = { "call CoasterBuilderHUDView(Clone) UI_ValidateButton", "frames 200" };

        // A tap on the coaster's station opens its info panel, whose edit button opens the builder.
        private static readonly string[] EditFromItsInfoPanel = { "touch 727 1007", "frames 30", "call InfoPanelView(Clone) UI_EditButton", "frames 30" };

        // The coins that the last listing of the HUD shows.
        private static int Coins(string output)
        {
            // Thousands separators are allowed under the invariant culture, so "5,000" reads as
            // 5000.
            return int.Parse(PlayerSession.Shown(output, "MainHUDView", "softCashText"), NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }

        internal static IEnumerable<string> DragEndNode(string to)
        {
            // Selects the last node, gives it 9 frames, then drags from the screen's centre, where
            // the end node is shown, to the given point; LoopDrags[0] gives "drag 540 960 1061
            // 960".
            return new[] { "call CoasterBuilderHUDView(Clone) UI_SelectLastNodeButton", "frames 9", "drag 540 960 " + to };
        }

        internal static string[] Commands(params IEnumerable<string>[] parts)
        {
            // Joins the lists in order into one command array, so Commands(A, B) runs all of A
            // before B.
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// A fresh save has no wooden parts. After the tutorial is skipped, picking the coaster
        /// brings the incomplete-collection dialog, no builder opens and the 5,000 coins are
        /// untouched.
        /// </summary>
        [Fact]
        public void WoodenCoasterWithoutItsPartsOffersTheShopAndBuildsNothing()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = session.Run(Commands(new[] { "frames 300", "call TutorialView(Clone) SkipButtonClick", "call GameDialogView(Clone) UI_AcceptButton", "frames 30" },
                    PickWoodenCoaster, new[] { "show" }));

                Assert.Equal("Collection incomplete", PlayerSession.Shown(output, "GameDialogView", "titleText"));
                Assert.DoesNotContain("[CoasterBuildingView]", output);
                Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
            }
        }

        /// <summary>
        /// The builder starts with only the station laid, 40 of the 400 m.
        /// </summary>
        [Fact]
        public void NewCoasterOpensTheBuilderOnItsStation()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                string output = session.Run(Commands(BuildWoodenCoaster, new[] { "show" }));

                Assert.Equal("40 / 400 m", PlayerSession.Shown(output, "CoasterBuildingView", "CompletionText"));
                Assert.Contains("[CoasterNodeEditorView]", output);
            }
        }

        /// <summary>
        /// One drag of the end node to the first loop point adds 32 m, from 40 to 72.
        /// </summary>
        [Fact]
        public void DraggingTheEndNodeExtendsTheTrack()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                string output = session.Run(Commands(BuildWoodenCoaster, DragEndNode(LoopDrags[0]), new[] { "show" }));

                Assert.Equal("72 / 400 m", PlayerSession.Shown(output, "CoasterBuildingView", "CompletionText"));
            }
        }

        /// <summary>
        /// Both sessions start from separate copies, so the removing one replays every raise
        /// command before removing. Raising the node touched after deselecting adds 9 m (72 to 81),
        /// and removing it gives back the 72 m left by the drag.
        /// </summary>
        [Fact]
        public void SelectedNodeIsRaisedByItsHeightHandleAndThenRemoved()
        {
            string[] raise = Commands(BuildWoodenCoaster, DragEndNode(LoopDrags[0]),
                new[] { "call CoasterBuilderHUDView(Clone) UI_DeselectButton", "frames 30", "touch 454 960", "frames 20", "drag 494 1000 494 1175", "show" });
            using (PlayerSession raising = WithWoodenParts(), removing = WithWoodenParts())
            {
                string raised = raising.Run(raise);
                string removed = removing.Run(Commands(raise, new[] { "call CoasterBuilderHUDView(Clone) UI_RemoveNodeButton", "frames 30", "show" }));

                Assert.Equal("81 / 400 m", PlayerSession.Shown(raised, "CoasterBuildingView", "CompletionText"));
                Assert.Equal("72 / 400 m", PlayerSession.Shown(removed, "CoasterBuildingView", "CompletionText"));
            }
        }

        /// <summary>
        /// Remove pressed right after building leaves the station's first node, so the length stays
        /// at 40 m.
        /// </summary>
        [Fact]
        public void TheStationsFirstNodeCannotBeRemoved()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                string output = session.Run(Commands(BuildWoodenCoaster, new[] { "call CoasterBuilderHUDView(Clone) UI_RemoveNodeButton", "frames 30", "show" }));

                Assert.Equal("40 / 400 m", PlayerSession.Shown(output, "CoasterBuildingView", "CompletionText"));
            }
        }

        /// <summary>
        /// Every LoopDrags point is dragged to in order, closing the loop; the test run is given
        /// 300 frames before the stats and ratings are read.
        /// </summary>
        [Fact]
        public void ClosedLoopTestRunShowsTheLayoutAndItsRatings()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                string output = session.Run(Commands(BuildWoodenCoaster, LoopDrags.SelectMany(DragEndNode),
                    new[] { "call CoasterBuilderHUDView(Clone) UI_TestButton", "frames 300", "show" }));

                Assert.StartsWith("Length: 344 m\nDuration: 34 s\n", PlayerSession.Shown(output, "CoasterBuildingView", "StatsText"));
                Assert.Equal("Excitement: 24\nIntensity: 19\nNausea: 7", PlayerSession.Shown(output, "CoasterBuildingView", "ResultsText"));
            }
        }

        [Fact]
        public void ValidatedCoasterIsPaidForAndRebuiltOnTheNextStart()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                // The leading show lists the HUD before building, so built holds two HUD listings;
                // cutting built before its last one lets Coins read the earlier count.
                string built = session.Run(Commands(new[] { "frames 300", "show" }, BuildWoodenCoaster, LoopDrags.SelectMany(DragEndNode),
                    new[] { "call CoasterBuilderHUDView(Clone) UI_ValidateButton", "frames 200", "show" }));
                // A second Run on the same session opens the game on the save the first left; the
                // touch lands on the station and opens its info panel.
                string reloaded = session.Run("frames 300", "touch 727 1007", "frames 30", "show");

                // The wooden coaster's 1,500.
                Assert.Equal(1500, Coins(built.Substring(0, built.LastIndexOf("[MainHUDView]"))) - Coins(built));
                Assert.Equal("Wooden coaster 1", PlayerSession.Shown(reloaded, "InfoPanelView", "titleText"));
                Assert.DoesNotContain("Exception", reloaded);
            }
        }

        [Fact]
        public void StationModifierKeepsItsStorageAfterARestart()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                // No pack gives a chosen card for sure, so the saved inventory is given the wooden
                // station modifier; the later runs use a server of their own, whose save does not
                // replace the device's.
                string prefs = Path.Combine(session.saveDirectory, "playerprefs.json");
                JsonNode saves = JsonNode.Parse(File.ReadAllText(prefs));
                saves["CardInventorySaveData.gd"]["value"] = "{\"parkIDs\":[\"Wooden_BYO\",\"Metallic_BYO\",\"Wooden_BaseSet\",\"Wooden_ChainAndBrake\",\"Wooden_Station\",\"Wooden_BasicTrain\",\"Wooden_DeluxeStation\"],"
                    + "\"amounts\":[1,1,1,1,1,1,1],\"levels\":[1,1,1,1,1,1,1]}";
                File.WriteAllText(prefs, saves.ToJsonString());
                string server = Path.Combine(session.saveDirectory, "other-server");

                // The station modifier button opens the card list, where the deluxe station card
                // added to the inventory above is chosen before validating.
                PlayerSession.RunAs(null, null, session.saveDirectory, server, Commands(new[] { "frames 300" }, PickWoodenCoaster,
                    new[] { "call ParkEditorHUDView(Clone) UI_ConfirmButton", "frames 30", "call CoasterBuilderHUDView(Clone) UI_StationModifierButton", "frames 30",
                        "call cardButtonPrefab_Wooden_DeluxeStation UI_BuildButtonClick", "frames 30" }, Validate));
                // Uses the same save and server as the build run, so this run reads back what that
                // one saved.
                string reloaded = PlayerSession.RunAs(null, null, session.saveDirectory, server, "frames 300", "touch 727 1007", "frames 30", "show");

                // The station's 500 and the modifier's 200.
                Assert.Equal("0 / 700", PlayerSession.Shown(reloaded, "InfoPanelView", "storageText"));
                Assert.DoesNotContain("Exception", reloaded);
            }
        }

        [Fact]
        public void BuiltCoasterIsEditedAgainAndKeepsItsNewLength()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                // Each Run starts again on the save the last one left: build and validate, then
                // edit through the info panel with one drag and validate, then reopen the builder.
                session.Run(Commands(BuildWoodenCoaster, Validate));
                session.Run(Commands(new[] { "frames 300" }, EditFromItsInfoPanel, DragEndNode(LoopDrags[0]), Validate));
                string reloaded = session.Run(Commands(new[] { "frames 300" }, EditFromItsInfoPanel, new[] { "show" }));

                // 72 m is the length after one drag, so the edit was kept rather than the first 40
                // m.
                Assert.Equal("72 / 400 m", PlayerSession.Shown(reloaded, "CoasterBuildingView", "CompletionText"));
                Assert.DoesNotContain("Exception", reloaded);
            }
        }

        [Fact]
        public void WoodenCoastersTrainPickerListsOnlyWoodenTrains()
        {
            using (PlayerSession session = WithWoodenParts())
            {
                string output = session.Run(Commands(BuildWoodenCoaster, new[] { "call CoasterBuilderHUDView(Clone) UI_TrainModifierButton", "frames 30", "show" }));

                // Its own train and the wooden long train; not the metal long train.
                string[] picker = output.Split('\n').SkipWhile(l => l != "[SpecialInsertSelectionView]").Skip(1).TakeWhile(l => l.StartsWith("  ")).ToArray();
                // The picker lines are the indented ones under the view's header. Only the card
                // names are compared, in order, so a third card or a swapped order fails.
                Assert.Equal(new[] { "  cardName: Wooden train", "  cardName: Long wooden train" }, picker.Where(l => l.StartsWith("  cardName: ")));
            }
        }
    }
}
