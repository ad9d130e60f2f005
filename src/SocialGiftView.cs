/*
 * Shows the gift items in the player's inventory as a scrollable list and lets the player open
 * them one at a time. An InitializeSocialGiftView command carries the item list, and once the
 * catalog request succeeds the view builds one GiftFriendData row per item whose id contains
 * "Gift", keeping each row in displayedGifts. Clicking a row disables every row, opens the gift
 * either as a generated card pack or through the row's claimed ceremony, and passes the instance
 * id to SocialInventoryManager.OpenGift. When a ceremony finishes, OnGiftCeremonyFinish sends an
 * OnGiftReceivedCelebrationOver command back through the view manager. That command logs
 * analytics, removes the row, re-enables the others and closes the view once no rows remain.
 */
using Evrivik.RCTM.L10N;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using UnityEngine.UI;
using System.Collections.Generic;
using Evrivik.RCTM.Social;
using PlayFab.ClientModels;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Sound;
using System;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Events;
using FriendInfo = Evrivik.RCTM.Social.FriendInfo;

public class SocialGiftView : BaseView
{
    /// <summary>
    /// Passed with the instance id to SocialInventoryManager.OpenGift each time a gift row is
    /// clicked.
    /// </summary>
    private const int NumberOfRetries = 3;
    private static readonly string prefabFilePath = "UIElements/GiftFriendData";
    private GameObject giftFriendPrefab = null;
    private Transform containerViewport = null;
    /// <summary>
    /// Rows currently listed; EnableAllGiftButtons walks it, and the view closes when a received
    /// gift leaves it empty.
    /// </summary>
    private List<GiftFriendData> displayedGifts = new List<GiftFriendData>();

    /// <summary>
    /// Commands accepted by UpdateView inside SocialGiftUpdateViewData; NONE and any other value
    /// reach the default case and do nothing.
    /// </summary>
    public enum SocialGiftUpdateViewCommand
    {
        NONE,
        InitializeSocialGiftView,
        OnGiftReceivedCelebrationOver
    }
    public struct SocialGiftUpdateViewData
    {
        public SocialGiftUpdateViewCommand command;
        /// <summary>
        /// Must be a List&lt;ItemInstance&gt; for InitializeSocialGiftView and a GiftFriendData for
        /// OnGiftReceivedCelebrationOver, since UpdateView casts it directly and a wrong type
        /// throws.
        /// </summary>
        public object data;
    }
    [SerializeField]
    private Sprite ticketsGiftSprite;
    [SerializeField]
    private Sprite coinsGiftSprite;
    [SerializeField]
    private Sprite cardsGiftSprite;
    [SerializeField]
    private Sprite lanlevexProfilePicture;

    private void Awake()
    {
        // Every new gift row is parented under this content transform.
        containerViewport = transform.FindChild("HUDElements/AchievementsList/ScrollView/Viewport/Content");
        // The prefab is loaded once and instantiated for every row.
        if (giftFriendPrefab == null)
        {
            giftFriendPrefab = Resources.Load<GameObject>(prefabFilePath);
        }
    }

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        base.TransitionIn(onInComplete);
        ViewManager.Instance.UpdateView(ViewIDs.VIEW_ID_MAIN_HUD_VIEW, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1.0f);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        // Memory cleanup, the close sound and the announcement signal all run before the base
        // transition starts.
        MemoryCleaner.CleanMemory();
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1.0f);
        AnnouncementManager.Instance.ReadyToShowAnnouncement();
        base.TransitionOut(onOutComplete);
    }

    public override void UpdateView(object data)
    {
        // Null data, and any data that is not a SocialGiftUpdateViewData, is ignored.
        if (data == null)
        {
            return;
        }

        if (data is SocialGiftUpdateViewData)
        {
            SocialGiftUpdateViewData commandData = (SocialGiftUpdateViewData)data;
            switch (commandData.command)
            {
                case SocialGiftUpdateViewCommand.InitializeSocialGiftView:
                    // The item list comes from the command itself; building rows waits until the
                    // catalog request succeeds, and a failure closes the view instead.
                    System.Action onCatalogRetrieveSuccess = () => { UpdateViewOnCatalogRetrievedSuccess((List<ItemInstance>)commandData.data); };
                    SocialInventoryManager.Instance.GetCatalog(onCatalogRetrieveSuccess, OnCatalogRetrievedFailed);
                    break;

                case SocialGiftUpdateViewCommand.OnGiftReceivedCelebrationOver:
                    GiftFriendData giftData = (GiftFriendData)commandData.data;
                    OnGiftReceived(giftData);
                    // Buttons were disabled when the gift was clicked, so the remaining rows are
                    // switched back on here.
                    EnableAllGiftButtons(true);

                    if (displayedGifts.Count == 0)
                    {
                        CloseGiftView();
                    }
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Static so the ceremony path can close the view; after removing it, either the announcement
    /// HUD is added or the normal game state event is dispatched.
    /// </summary>
    public static void CloseGiftView()
    {
        ViewManager.Instance.RemoveView(ViewIDs.SocialGiftsView);

        if (AnnouncementManager.Instance.HasAnnouncementToShow())
        {
            ViewManager.Instance.AddView(ViewIDs.AnnouncementHUD, null);
        }
        else
        {
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }
    }

    private void UpdateViewOnCatalogRetrievedSuccess(List<ItemInstance> itemsInInventory)
    {
        for (int i = 0, count = itemsInInventory.Count; i < count; i++)
        {
            ItemInstance itemInInventory = itemsInInventory[i];

            // The match is case-sensitive, so an id such as "gift_02" is skipped and gets no row.
            if (itemInInventory.ItemId.Contains("Gift"))
            {
                GiftFriendData giftFriendData = Instantiate(giftFriendPrefab).GetComponent<GiftFriendData>();
                int amount = 0;
                // GetItemContent returns a type code and writes an amount through the out
                // parameter; both go into Initialize and the code picks the icon below.
                int itemConsumed = SocialInventoryManager.Instance.GetItemContent(itemInInventory.ItemId, out amount);

                giftFriendData.Initialize(itemConsumed, amount, itemInInventory);
                AddGiftButtonListener(giftFriendData);

                // The label key is the display name lowercased with spaces turned into
                // underscores, e.g. "Friend Gift" becomes "friend_gift".
                giftFriendData.transform.FindChild("AmountGroup/Amount").GetComponent<Text>().text = Localization.Instance.GetLocalizedString(itemInInventory.DisplayName.ToLower().Replace(" ", "_"));
                // Card items whose display name matches a pack id get the pack's localization id
                // as the label; otherwise the label set just above stays.
                if (itemInInventory.ItemId.ToLower().Contains("card"))
                {
                    CardPack cardPack = CardPack.GetCardPackOfPackId(itemInInventory.DisplayName);
                    if (cardPack != null)
                    {
                        giftFriendData.transform.FindChild("AmountGroup/Amount").GetComponent<Text>().text = Localization.Instance.GetLocalizedString(cardPack.locId);
                    }
                }
                

                // Type code 0 shows the cards icon, 1 the tickets icon, and any other value, e.g.
                // 2, the coins icon.
                switch (itemConsumed)
                {
                    case 0:
                        giftFriendData.transform.FindChild("Image").GetComponent<Image>().sprite = cardsGiftSprite;
                        break;
                    case 1:
                        giftFriendData.transform.FindChild("Image").GetComponent<Image>().sprite = ticketsGiftSprite;
                        break;
                    default:
                        giftFriendData.transform.FindChild("Image").GetComponent<Image>().sprite = coinsGiftSprite;
                        break;
                }

                // Items with this annotation get a fixed sender name and lanlevexProfilePicture;
                // for every other item the annotation is treated as the sender's PlayFab id.
                if (itemInInventory.Annotation.Contains("Granted via Game Manager"))
                {
                    giftFriendData.transform.FindChild("Name").GetComponent<Text>().text = "Robin";
                    giftFriendData.transform.FindChild("FriendPhotoBG/FriendPhoto").GetComponent<Image>().sprite = lanlevexProfilePicture;
                }
                else
                {
                    SetFriendInformation(giftFriendData.gameObject, itemInInventory);
                }

                displayedGifts.Add(giftFriendData);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position.
                giftFriendData.transform.SetParent(containerViewport, false);
            }
        }
    }

    private void OnCatalogRetrievedFailed()
    {
        CloseGiftView();
    }

    /// <summary>
    /// Sets name and photo from each friend whose PlayFab id equals the annotation; the loop does
    /// not stop early, so the last match wins, and no match leaves the prefab's defaults.
    /// </summary>
    private void SetFriendInformation(GameObject giftFriendObject, ItemInstance itemInstance)
    {
        List<FriendInfo> allFriendsInfo = SocialPlatformsManager.Instance.GetFriendsList();
        for (int i = 0, count = allFriendsInfo.Count; i < count; i++)
        {
            FriendInfo friendInfo = allFriendsInfo[i];
            if ((friendInfo.PlayfabInfo != null) && (friendInfo.PlayfabInfo.FriendPlayFabId == itemInstance.Annotation))
            {
                giftFriendObject.transform.FindChild("Name").GetComponent<Text>().text = friendInfo.Name;

                Texture2D friendPicture = friendInfo.GetProfilePicture();
                if (friendPicture != null)
                {
                    // The sprite covers the whole texture, with its pivot at the center.
                    Rect rec = new Rect(0, 0, friendPicture.width, friendPicture.height);
                    giftFriendObject.transform.FindChild("FriendPhotoBG/FriendPhoto").GetComponent<Image>().sprite = Sprite.Create(friendPicture, rec, new Vector2(0.5f, 0.5f));
                }
            }
        }
    }

    private void AddGiftButtonListener(GiftFriendData giftFriendData)
    {
        // The closure captures this row so the click handler knows which gift was pressed.
        giftFriendData.AddButtonListener(delegate { OnGiftButtonClicked(giftFriendData); });
    }

    private void OnGiftButtonClicked(GiftFriendData giftData)
    {
        // Rows are disabled first so no second gift can be opened while this one is being handled.
        EnableAllGiftButtons(false);
        OpenGift(giftData);
        SocialInventoryManager.Instance.OpenGift(giftData.ItemInstance.ItemInstanceId, NumberOfRetries, null);
    }

    private void OpenGift(GiftFriendData giftData)
    {
        // "Gift_01" always opens the "Pack_Friend" pack whatever its display name; other card
        // items use the pack named by their display name.
        if (giftData.ItemInstance.ItemId == "Gift_01")
        {
            CardPack cardPack = CardPack.GetCardPackOfPackId("Pack_Friend");
            CardPack openedCardPack = new CardPack();
            openedCardPack.Generate(cardPack);
            // The generated pack goes to the open-pack UI with false, and the finish command is
            // sent at once, so the row is removed straight away.
            EventSystem.Dispatch<UIEvent>(UIEvent.OpenPackPressed, new object[] { openedCardPack, false });
            OnGiftCeremonyFinish(giftData);
        }
        else if (giftData.ItemInstance.ItemId.ToLower().Contains("card"))
        {
            CardPack cardPack = CardPack.GetCardPackOfPackId(giftData.ItemInstance.DisplayName);
            if (cardPack != null)
            {
                CardPack openedCardPack = new CardPack();
                openedCardPack.Generate(cardPack);
                EventSystem.Dispatch<UIEvent>(UIEvent.OpenPackPressed, new object[] { openedCardPack, false });
                OnGiftCeremonyFinish(giftData);
            }
            else
            {
                // Gifts without a matching pack play the row's claimed ceremony and retrieve their
                // content; buttons come back on immediately because the row stays until the
                // ceremony reports it is finished.
                giftData.StartClaimedCeremony();
                SocialInventoryManager.Instance.RetrieveItemContent(giftData.ItemInstance.ItemId);
                EnableAllGiftButtons(true);
            }
        }
        else
        {
            giftData.StartClaimedCeremony();
            SocialInventoryManager.Instance.RetrieveItemContent(giftData.ItemInstance.ItemId);
            EnableAllGiftButtons(true);
        }
    }

    private void OnGiftReceived(GiftFriendData giftData)
    {
        // The sender is read back from the row's label, so annotated gifts report the fixed name
        // and unmatched friends report the prefab's default text.
        string name = giftData.transform.FindChild("Name").GetComponent<Text>().text;
        string analyticsEventName = AnalyticsConstants.GiftReceivedEventName;
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("giftedPlayerLevel", Account.Instance.PlayerLevel);
        parameters.Add("giftSender", name);
        AnalyticsWrapper.SendEvent(analyticsEventName, parameters);

        // The row leaves the list before it is destroyed, so later EnableAllGiftButtons calls
        // never touch a destroyed row.
        displayedGifts.Remove(giftData);
        Destroy(giftData.gameObject);
    }

    private void EnableAllGiftButtons(bool enable)
    {
        for (int i = 0, count = displayedGifts.Count; i < count; i++)
        {
            displayedGifts[i].EnableButton(enable);
        }
    }

    /// <summary>
    /// Static so ceremony code can call it; it routes through ViewManager to reach this view's
    /// OnGiftReceivedCelebrationOver case in UpdateView.
    /// </summary>
    public static void OnGiftCeremonyFinish(GiftFriendData giftData)
    {
        SocialGiftUpdateViewData commandData;
        commandData = new SocialGiftUpdateViewData();

        commandData.command = SocialGiftUpdateViewCommand.OnGiftReceivedCelebrationOver;
        commandData.data = giftData;

        ViewManager.Instance.UpdateView(ViewIDs.SocialGiftsView, commandData);
    }
    
    
}
