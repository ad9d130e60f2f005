/*
 * Represents one received gift row with a claim button. Initialize stores the gift's item id,
 * amount and inventory instance once. The claim button handler and StartClaimedCeremony both
 * dispatch on itemID: coins and tickets each play their effect and animate the matching HUD
 * counter, while any other id does nothing.
 */
using PlayFab.ClientModels;
using UnityEngine;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Player;
using UnityEngine.UI;

public  class GiftFriendData : MonoBehaviour
{
    private bool initialized;
    private int itemID;
    private int giftAmount;
    private ItemInstance itemInstance;

    public ItemInstance ItemInstance { get { return itemInstance; } }

    [SerializeField]
    private Button claimButton;

    [SerializeField]
    private GameObject coinsVFX;
    [SerializeField]
    private GameObject ticketsVFX;

    public void Awake()
    {
        initialized = false;
    }

    /// <summary>
    /// Calls after the first are ignored, so a row keeps its first gift until Awake runs again.
    /// </summary>
    public void Initialize(int itemID, int giftAmount, ItemInstance itemInstance)
    {
        if (initialized)
            return;

        this.itemID = itemID;
        this.giftAmount = giftAmount;
        this.itemInstance = itemInstance;
        initialized = true;
    }

    public void UI_OnClaimButtonPressed()
    {
        switch (itemID)
        {
            case (int)Gifts.tickets:
                StartTicketCeremony(); break;
            case (int)Gifts.coins:
                StartCoinCeremony(); break;
            case (int)Gifts.notYetClaimed:
                break;
            default:
                break;
        }
    }

    public void StartClaimedCeremony()
    {
        switch (itemID)
        {
            case (int)Gifts.tickets:
                StartTicketCeremony(); break;
            case (int)Gifts.coins:
                StartCoinCeremony(); break;
            case (int)Gifts.notYetClaimed:
                break;
            default:
                break;
        }
    }

    private void StartCoinCeremony()
    {
        // Before Initialize there is no gift to show, so nothing is played.
        if(initialized == false) { return; }
        CelebrationManager.celebrationFXManager.PlayGiftVFX(itemID, this, coinsVFX);

        MainHUDView mainHUDView = FindObjectOfType<MainHUDView>();
        if (mainHUDView)
        {
            int softCurrency = Wallet.Instance.SoftCurrency;
            // The HUD counter animates from the current wallet value to that value plus the gift.
            // For example, 500 coins and a gift of 100 animate from 500 to 600.
            mainHUDView.StartRefreshLerpSoftCurrency(transform.position, softCurrency, softCurrency + giftAmount);
        }
    }

    private void StartTicketCeremony()
    {
        if (initialized == false) { return; }
        CelebrationManager.celebrationFXManager.PlayGiftVFX(itemID, this, ticketsVFX);

       MainHUDView mainHUDView = FindObjectOfType<MainHUDView>();
        if (mainHUDView)
        {
            int hardCurrency = Wallet.Instance.HardCurrency;
            mainHUDView.StartRefreshLerpHardCurrency(transform.position, hardCurrency, hardCurrency + giftAmount);
        }
    }

    /// <summary>
    /// Toggles only whether the button is interactable; the button stays visible either way.
    /// </summary>
    public void EnableButton(bool enable)
    {
        claimButton.interactable = enable;
    }

    /// <summary>
    /// Listeners accumulate, so adding the same action twice makes it run twice per click.
    /// </summary>
    public void AddButtonListener(UnityEngine.Events.UnityAction action)
    {
        claimButton.onClick.AddListener(action);
    }
}
