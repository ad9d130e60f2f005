/*
 * Plays scripted command lists through a PlayerSession and checks the text each run returns. In
 * that text, each `show` prints listings headed by a bracketed view name, with indented "
 * element: text" lines under them. Play puts InPark in front of every script so the HUD's buttons
 * are usable. Listings cuts the output into one piece per `show`, and Shown reads every text of
 * one element from the last listing of a view. To read an earlier listing, a test first cuts the
 * output before a line logged after it, such as "purchaseClickAnswer", so the wanted listing
 * becomes the last.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The economy (wallet, shop, packs, store, daily pack, promo, level bubble) and the main HUD's
    // buttons, settings and info bubbles, played through the program from its start.
    public class EconomyAndHudTests
    {
        // Enter the park and skip the first tutorial sequence, which hides the HUD's buttons.
        private static readonly string[] InPark =
        {
            "frames 300",
            "call TutorialView(Clone) SkipButtonClick",
            "call GameDialogView(Clone) UI_AcceptButton",
            "frames 30"
        };

        /// <summary>
        /// All commands go to one Run call, so InPark and the test's own steps play in a single run
        /// of the program; Concat keeps InPark first.
        /// </summary>
        private static string Play(PlayerSession session, params string[] commands)
        {
            return session.Run(InPark.Concat(commands).ToArray());
        }

        // Each listing by `show`, from its HUD (open in every listing) to the next listing.
        private static string[] Listings(string output)
        {
            // Splitting on the HUD header gives one piece per listing. Skip(1) drops the log text
            // before the first header, and the header that Split removes is put back so
            // PlayerSession.Shown can still find it. For "log [MainHUDView] a [MainHUDView] b" the
            // result is two strings, each starting at its header.
            return output.Split(new[] { "[MainHUDView]" }, System.StringSplitOptions.None).Skip(1).Select(l => "[MainHUDView]" + l).ToArray();
        }

        /// <summary>
        /// Unlike PlayerSession.Shown, which yields a single text, this returns every text of the
        /// element in the view's last listing, in order, so tab labels and pack names can be
        /// compared as lists.
        /// </summary>
        private static string[] Shown(string output, string view, string element)
        {
            // Trailing carriage returns are trimmed so the exact header match below also works
            // with Windows line endings.
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // If the view never shows, LastIndexOf gives -1 and the start >= 0 test makes the
            // result empty, instead of reading from the first line. The Substring drops the
            // two-space indent, the name, and the colon with its space: for "  label: Cards", 5 +
            // 4 = 9 characters go, leaving "Cards".
            int start = System.Array.LastIndexOf(lines, "[" + view + "]");
            // A text may run over several lines, so a listing ends at the next bracketed line.
            return lines.Skip(start + 1).TakeWhile(l => start >= 0 && !l.StartsWith("["))
                .Where(l => l.StartsWith("  " + element + ": ")).Select(l => l.Substring(element.Length + 4)).ToArray();
        }

        [Fact]
        public void ShopOpensOnTheCardTabAndATabShowsOnlyItsPacks()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The first show lists the shop as it opens; the second lists it after the Coins
                // filter.
                string output = Play(session, "call MainHUDView(Clone) UI_OpenShop", "frames 30", "show",
                    "call ShopView(Clone) Filter Coins", "show");

                // Cutting before the last filter log line leaves the first show's ShopView as the
                // last listing, so the card tab is read here; the uncut output below gives the
                // coin tab.
                string cardTab = output.Substring(0, output.LastIndexOf("check_store storeTab=Coins"));
                Assert.Equal(new[] { "Cards", "Coins", "Tickets", "Bundles" }, Shown(cardTab, "ShopView", "label"));
                Assert.Contains("Small card pack", Shown(cardTab, "ShopView", "nameLabel"));
                Assert.DoesNotContain("Bag of coins", Shown(cardTab, "ShopView", "nameLabel"));
                string[] coinTab = Shown(output, "ShopView", "nameLabel");
                Assert.Contains("Bag of coins", coinTab);
                Assert.Contains("Pile of coins", coinTab);
                Assert.DoesNotContain("Small card pack", coinTab);
            }
        }

        [Fact]
        public void CardPackBoughtWithCoinsTakesItsPriceAndIsOpened()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = Play(session, "call MainHUDView(Clone) UI_OpenShop", "frames 30",
                    "click shopButtonPrefab_CardPack_Small", "frames 5", "show",
                    "call ShopDialogView(Clone) UI_AcceptButton", "frames 60", "show");

                // Cut before the logged purchase answer, the last ShopDialogView listing is the
                // confirmation dialog from the first show.
                Assert.Equal("Confirm purchase", Shown(output.Substring(0, output.IndexOf("purchaseClickAnswer")), "ShopDialogView", "titleText").Single());
                // A new game starts with 5,000 coins (see the restart tests), so the small card
                // pack took 500.
                Assert.Equal("4,500", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
                Assert.Contains("cardPackOpeningType=Pack_Shop_Small", output);
                // The last HUD listing holds no dialog, because accepting closed it.
                Assert.DoesNotContain("[ShopDialogView]", output.Substring(output.LastIndexOf("[MainHUDView]")));
            }
        }

        [Fact]
        public void WalletAndTheDailyPackClaimAreKeptAcrossARestart()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The first run claims the daily pack and buys the large card pack; the second Run
                // below starts the program again on the same save folder.
                Play(session, "call dailyRewardButton UI_DailyRewardButton", "frames 250",
                    "call MainHUDView(Clone) UI_OpenShop", "frames 30",
                    "click shopButtonPrefab_CardPack_Large", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 500");
                string output = session.Run("frames 300", "show");

                // Tickets start at 50, as the cancelled ticket purchase test shows, so 30 means
                // the large card pack took 20 tickets and no coins.
                Assert.Equal("30", PlayerSession.Shown(output, "MainHUDView", "hardCashText"));
                Assert.Equal("5,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
                // A countdown rather than "Open!" shows the daily claim survived the restart.
                Assert.Matches(@"^\d+m \d+s$", PlayerSession.Shown(output, "MainHUDView", "counter"));
            }
        }

        [Fact]
        public void TicketPricedCoinPackPaysOutAndWhenShortTheWalletOffersTheTicketShop()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // Coins_Large is bought twice. The first purchase goes through; the second is
                // short of tickets and opens a dialog, which is listed and then accepted.
                string output = Play(session, "call MainHUDView(Clone) UI_OpenShopCoin", "frames 30",
                    "click shopButtonPrefab_Coins_Large", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 90",
                    "click shopButtonPrefab_Coins_Large", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 10", "show",
                    "call GameDialogView(Clone) UI_AcceptButton", "frames 30", "show");

                // Cut before the last logged insufficient-funds answer, the last GameDialogView
                // listing is the one from the first show.
                Assert.Equal("Not enough tickets", Shown(output.Substring(0, output.LastIndexOf("insufficientFundsAnswer")), "GameDialogView", "titleText").Single());
                // The 5,000 starting coins plus the pack's payout give 11,000, so the pack pays
                // 6,000.
                Assert.Equal("11,000", PlayerSession.Shown(output, "MainHUDView", "softCashText"));
                // The first purchase used all 50 tickets, which is why the second was short.
                Assert.Equal("0", PlayerSession.Shown(output, "MainHUDView", "hardCashText"));
                // Accepting the offer moves the shop from the coin packs to the ticket packs.
                Assert.Contains("Handful of tickets", Shown(output, "ShopView", "nameLabel"));
                Assert.DoesNotContain("Pile of coins", Shown(output, "ShopView", "nameLabel"));
                Assert.DoesNotContain("[GameDialogView]", output.Substring(output.LastIndexOf("[MainHUDView]")));
            }
        }

        [Fact]
        public void DecliningTheShopOfferWhenShortKeepsTheWalletAndTheShopAsTheyWere()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // Each large card pack costs 20 tickets, so 50 becomes 30, then 10. The third
                // attempt is short and brings up the dialog, which is closed rather than accepted.
                string output = Play(session, "call MainHUDView(Clone) UI_OpenShop", "frames 30",
                    "click shopButtonPrefab_CardPack_Large", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 5",
                    "click shopButtonPrefab_CardPack_Large", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 5",
                    "click shopButtonPrefab_CardPack_Large", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 5",
                    "call GameDialogView(Clone) UI_CloseButton", "frames 30", "show");

                Assert.Contains("insufficientFundsAnswer=No", output);
                // Only the two paid purchases came off: 50 − 20 − 20 = 10.
                Assert.Equal("10", PlayerSession.Shown(output, "MainHUDView", "hardCashText"));
                // The shop stays on the card tab instead of moving to the ticket packs.
                Assert.Contains("Small card pack", Shown(output, "ShopView", "nameLabel"));
                Assert.DoesNotContain("[GameDialogView]", output.Substring(output.LastIndexOf("[MainHUDView]")));
            }
        }

        // The store stand-in answers every purchase as cancelled, and a test in its own process
        // cannot mark one paid, so only the cancelled path of a money purchase is played here.
        [Fact]
        public void MoneyPurchaseCancelledByTheStoreGrantsNothingAndClosesTheWait()
        {
            using (PlayerSession session = new PlayerSession())
            {
                string output = Play(session, "call MainHUDView(Clone) UI_OpenShopTicket", "frames 30",
                    "click shopButtonPrefab_Tickets_Small", "frames 5", "call ShopDialogView(Clone) UI_AcceptButton", "frames 60", "show");

                Assert.Contains("purchase Tickets_Small cancelled", output);
                // Tickets stay at the starting 50, since nothing was granted.
                Assert.Equal("50", PlayerSession.Shown(output, "MainHUDView", "hardCashText"));
                // In the last listing the loading wait and any dialog are gone, while the shop is
                // still open.
                string last = output.Substring(output.LastIndexOf("[MainHUDView]"));
                Assert.DoesNotContain("[LoadingView]", last);
                Assert.DoesNotContain("[GameDialogView]", last);
                Assert.Contains("[ShopView]", last);
            }
        }

        [Fact]
        public void DailyFreePackOpensTheStarterCardsIntoTheInventoryAndStartsTheCountdown()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // There are three shows: before the claim, after it, and with the build menu open.
                string output = Play(session, "show", "call dailyRewardButton UI_DailyRewardButton", "frames 250", "show",
                    "call MainHUDView(Clone) UI_BuildButton", "frames 30", "show");

                string[] shows = Listings(output);
                Assert.Contains("Pack_Tutorial_01", shows[0]);
                Assert.Equal("Open!", PlayerSession.Shown(shows[0], "MainHUDView", "counter"));
                // After the claim the counter becomes a minutes-and-seconds countdown.
                Assert.Matches(@"^\d+m \d+s$", PlayerSession.Shown(shows[1], "MainHUDView", "counter"));
                string menu = output.Substring(output.LastIndexOf("[ParkEntitySelectionView]"));
                string card = menu.Substring(menu.IndexOf("cardName: Merry-go-round"));
                // The card's text runs from its cardName line to the next one; starting the search
                // at index 1 skips the match at the start of the cut.
                card = card.Substring(0, card.IndexOf("cardName:", 1));
                // The opened starter cards reach the build menu, where the Merry-go-round card's
                // amount reads "1 / 2".
                Assert.Contains("  amount: 1 / 2", card);
            }
        }

        [Fact]
        public void PromoBannerOpensTheShopFromTheHudAndOffersThePackInTheShop()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The HUD banner is listed, then clicked to open the shop; the shop's own banner
                // is then clicked to open the purchase dialog.
                string output = Play(session, "show", "call shopPromo UI_ClickPromotion", "frames 30", "show",
                    "call ShopView(Clone)/shopPromoGroup/shopPromoParent/shopPromo UI_ClickPromotion", "frames 10", "show");

                string[] shows = Listings(output);
                Assert.Equal("Welcome offer", PlayerSession.Shown(shows[0], "MainHUDView", "promoWelcomeTitle"));
                Assert.Equal("75% off", PlayerSession.Shown(shows[0], "MainHUDView", "promoWelcomeSticker"));
                Assert.Equal("2,000 coins", PlayerSession.Shown(shows[0], "MainHUDView", "promoWelcomeCoins"));
                Assert.Equal("8 cards", PlayerSession.Shown(shows[0], "MainHUDView", "promoWelcomeCards"));
                // The HUD banner opens the shop filtered to the welcome pack, not the dialog
                // directly.
                Assert.DoesNotContain("[ShopDialogView]", shows[1]);
                Assert.Contains("Welcome pack", Shown(shows[1], "ShopView", "nameLabel"));
                Assert.DoesNotContain("Small card pack", Shown(shows[1], "ShopView", "nameLabel"));
                // The third listing is the purchase dialog, priced in money.
                Assert.Equal("$1.99", Shown(shows[2], "ShopDialogView", "costText").Single());
                // Searching from messageText onward finds the coin amount in the dialog's message
                // or the lines after it.
                Assert.Contains("2,000 coins", shows[2].Substring(shows[2].IndexOf("messageText")));
            }
        }

        [Fact]
        public void PlayerLevelBubbleBrowsesLevelsAndReopensOnTheNextLevel()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The bubble is opened, stepped to the next level, closed by a touch on the
                // screen, and opened again.
                string output = Play(session, "call playerLevel OpenCloseBubble", "frames 5", "show",
                    "call playerLevel UI_NextLevel", "frames 5", "show",
                    "touch 500 500", "frames 5", "call playerLevel OpenCloseBubble", "frames 5", "show");

                string[] shows = Listings(output);
                // The browsed level is locked, and reopening starts from the current level again.
                Assert.Equal(new[] { "To next level", "Level locked", "To next level" }, shows.Select(l => PlayerSession.Shown(l, "MainHUDView", "title")));
                // The current level shows progress toward 50 XP, while the next level shows the
                // 150 it needs.
                Assert.Equal(new[] { "XP 0/50", "XP needed: 150", "XP 0/50" }, shows.Select(l => PlayerSession.Shown(l, "MainHUDView", "xpText")));
            }
        }

        [Fact]
        public void MainHudButtonsOpenTheirViews()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // Each view is opened from the HUD, listed, and closed with the back key before
                // the next button is pressed.
                string output = Play(session,
                    "call MainHUDView(Clone) UI_OpenSettings", "frames 30", "show", "back", "frames 10",
                    "call MainHUDView(Clone) UI_BuildButton", "frames 30", "show", "back", "frames 10",
                    "call MainHUDView(Clone) UI_OpenShopTicket", "frames 30", "show");

                string[] shows = Listings(output);
                Assert.Contains("[SettingsView]", shows[0]);
                Assert.Contains("[ParkEntitySelectionView]", shows[1]);
                // Each listing holds only the view opened for it, so the back key closed the one
                // before.
                Assert.DoesNotContain("[SettingsView]", shows[1]);
                Assert.Contains("Handful of tickets", Shown(shows[2], "ShopView", "nameLabel"));
                Assert.DoesNotContain("[ParkEntitySelectionView]", shows[2]);
            }
        }

        [Fact]
        public void SettingsShowLanguageAndSignInOpenTheTermsLinkAndCloseOnBack()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The terms and credits buttons are pressed with no frames between them; two back
                // presses then close what is open, settings last.
                string output = Play(session, "call MainHUDView(Clone) UI_OpenSettings", "frames 30", "show",
                    "call SettingsView(Clone) UI_TermsOfService", "call SettingsView(Clone) UI_ShowCredits",
                    "back", "frames 5", "back", "frames 10", "show");

                Assert.Equal("English", PlayerSession.Shown(output, "SettingsView", "languageName"));
                Assert.Equal("Sign in", PlayerSession.Shown(output, "SettingsView", "facebookButtonText"));
                // The terms button is checked through the logged OpenURL line, since it opens no
                // view.
                Assert.Contains("Application.OpenURL: https://www.publisher.example/terms-of-service", output);
                Assert.DoesNotContain("[SettingsView]", output.Substring(output.LastIndexOf("[MainHUDView]")));
            }
        }

        // A text missing from the string table shows as its key, and every key has "__" in it.
        [Fact]
        public void MissionsAchievementsShopBuildMenuAndCardDetailsShowNoRawKey()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // This script skips the tutorial with its own commands instead of InPark. It then
                // lists the mission bubble and achievements and claims the daily pack before
                // opening the shop.
                var commands = new System.Collections.Generic.List<string> { "frames 300", "call TutorialView(Clone) Skip x", "frames 10",
                    "call missionGroup OpenCloseBubble", "frames 5", "show", "call missionGroup OpenCloseBubble",
                    "call MainHUDView(Clone) UI_OpenAchievements", "frames 10", "show", "back",
                    "call dailyRewardButton UI_DailyRewardButton", "frames 250", "call MainHUDView(Clone) UI_OpenShop", "frames 30" };
                // One show per shop tab gives the four ShopView listings counted below.
                foreach (string tab in new[] { "CardsPack", "Coins", "Tickets", "Bundle" })
                {
                    commands.AddRange(new[] { "call ShopView(Clone) Filter " + tab, "frames 10", "show" });
                }
                commands.AddRange(new[] { "back", "frames 10", "call MainHUDView(Clone) UI_BuildButton", "frames 30" });
                // Each entry is a filter and a sub-filter separated by a space; the seven entries
                // give the seven build-menu listings counted below.
                foreach (string category in new[] { "Coaster Coaster_Wooden", "Coaster Coaster_Metallic", "Food Food_Resto",
                    "Shops Shops_Gift", "Utilities Utilities_Services", "Decorations Deco_Nature", "Rides Rides_Flat" })
                {
                    string[] filters = category.Split(' ');
                    commands.AddRange(new[] { "call ParkEntitySelectionView(Clone) SetFilter " + filters[0], "call ParkEntitySelectionView(Clone) SetSubFilter " + filters[1], "frames 10", "show" });
                }
                // Last, a build-menu card is tapped so its details are listed.
                string output = session.Run(commands.Concat(new[] { "call peDataListElementPrefab_Flat_MerryGoRound UI_ButtonTapped", "frames 30", "show" }).ToArray());

                // Element lines have a two-space indent. Stack-trace lines start with "   at " and
                // also begin with two spaces, so they are left out.
                string[] texts = output.Split('\n').Where(l => l.StartsWith("  ") && !l.StartsWith("   at ")).ToArray();
                Assert.Empty(texts.Where(l => l.Contains("__")));
                // These lines prove that mission texts, achievement progress and card details were
                // listed, so the check above covered them.
                Assert.Contains(texts, l => l.StartsWith("  missionText1: "));
                Assert.Contains(texts, l => l.StartsWith("  progressText: "));
                Assert.Equal(4, Listings(output).Count(l => l.Contains("[ShopView]")));
                Assert.Equal(7, Listings(output).Count(l => l.Contains("[ParkEntitySelectionView]")));
                Assert.Contains(texts, l => l.StartsWith("  tooltipDescription: "));
                Assert.Contains("[ParkEntityDataButton]", output);
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void InfoBarBubblesOpenWithTheParkValueBreakdownAndPeepCounts()
        {
            using (PlayerSession session = new PlayerSession())
            {
                // The first show has both info bubbles closed. Both are then pressed in one frame,
                // and the second show lists them open.
                string output = Play(session, "show", "call parkValueInfoBar UI_BubblePressed", "call peepsInfoBar UI_BubblePressed", "frames 2", "show");

                // Everything before the last HUD header holds only the closed listing.
                string closed = output.Substring(0, output.LastIndexOf("[MainHUDView]"));
                // An element absent from a listing gives null, so closed bubbles list none of
                // their values.
                Assert.Null(PlayerSession.Shown(closed, "MainHUDView", "totalValue"));
                Assert.Null(PlayerSession.Shown(closed, "MainHUDView", "kidsAmountValue"));
                // A new park has no items placed, no value and no visitors, so each value is 0.
                Assert.Equal("0", PlayerSession.Shown(output, "MainHUDView", "itemsPlacedValue"));
                Assert.Equal("0", PlayerSession.Shown(output, "MainHUDView", "totalValue"));
                Assert.Equal("0", PlayerSession.Shown(output, "MainHUDView", "adultsAmountValue"));
            }
        }
    }
}
