using System.Collections.Generic;
using System.Linq;

namespace Game.Tests
{
    // Game days played through the program, for the tests that need a player some levels on.
    internal static class PlayedDays
    {
        // Game days pass (the game's own time hook: a day or more a millisecond). Each day the
        // free pack is claimed, on the first days a pack is bought with coins, and the missions
        // are claimed, or skipped for tickets and claimed, twice over; a pack's cards and a
        // level-up screen are tapped through. The first day also builds the tutorial mission's
        // merry-go-round.
        internal static string[] PlayDays(int days)
        {
            return Enumerable.Range(0, days).SelectMany(PlayDay).ToArray();
        }

        // The day of PlayDays that comes after that many days (0 for the first).
        internal static string[] PlayDay(int day)
        {
            string[] openCards = Enumerable.Repeat("call CardOpeningParent UI_NextCard", 14).ToArray();
            List<string> commands = new List<string>();
            commands.AddRange(new[] { "call TimeManager SetTimeFactor 100000000", "wait 0.001", "call TimeManager SetTimeFactor 1", "frames 30", "call dailyRewardButton UI_DailyRewardButton", "frames 60" });
            commands.AddRange(openCards);
            if (day == 0)
            {
                commands.AddRange(new[]
                {
                    "call MainHUDView(Clone) UI_BuildButton", "frames 30", "call peDataListElementPrefab_Flat_MerryGoRound UI_ButtonTapped", "frames 30",
                    "call ParkEntityInfoView(Clone) UI_BuildButtonClick", "frames 30", "click confirmButton", "frames 10"
                });
            }
            if (day < 7)
            {
                commands.AddRange(new[] { "call MainHUDView(Clone) UI_OpenShop", "frames 30", "click shopButtonPrefab_CardPack_Small", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 60" });
                commands.AddRange(openCards);
                commands.AddRange(new[] { "call ShopView(Clone) CloseUi", "frames 10" });
            }
            for (int round = 0; round < 2; round++)
            {
                for (int slot = 1; slot <= 3; slot++)
                {
                    commands.AddRange(new[] { "call missionGroup Mission" + slot + "Pressed", "frames 5" });
                    commands.AddRange(openCards);
                }
                for (int slot = 1; slot <= 3; slot++)
                {
                    commands.AddRange(new[] { "call missionGroup Recycle" + slot + "Pressed", "frames 5", "call missionGroup Mission" + slot + "Pressed", "frames 5" });
                    commands.AddRange(openCards);
                }
            }
            commands.AddRange(new[] { "frames 60", "call LevelUpView(Clone) UI_Close", "frames 5" });
            return commands.ToArray();
        }
    }
}
