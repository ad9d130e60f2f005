/*
 * Drives one shop entry: it shows a ShopPack's name, image, badge, sticker, amount and price, runs
 * the confirm dialog, takes payment and hands out what was bought. Refresh turns the pack data
 * into visible UI elements; ConfirmPurchaseUI opens a ShopDialog whose accept and close callbacks
 * are ApplyPurchase and CancelPurchase. ApplyPurchase pays in soft or hard currency right away, or
 * starts a store purchase and waits for OnPurchaseSuccess. Both routes end in AddPurchasedPack,
 * which grants currency and cards and then starts DelayedRewards to play the HUD and effects
 * sequence. shopPack, shopView and the cached cardPack are set from code and shared by all of
 * these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Analytic;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;

public class ShopButton : MonoBehaviour
{
	[SerializeField]
	private GameObject coinsVFX;
	[SerializeField]
	private GameObject ticketsVFX;
	[SerializeField]
	private Text nameLabel;
	[SerializeField]
	private Image image;
	[SerializeField]
	private Image badge;
	[SerializeField]
	private Text badgeLabel;
	[SerializeField]
	private Image sticker;
	[SerializeField]
	private Text stickerLabel;
	[SerializeField]
	private Text amountLabel;
	[SerializeField]
	private Text amountPastLabel;
	[SerializeField]
	private Image amountPastStroke;
	[SerializeField]
	private Text priceLabel;
	[SerializeField]
	private Image priceIcon;
	[SerializeField]
	private Text pricePastLabel;
	[SerializeField]
	private Image pricePastIcon;
	[SerializeField]
	private Image pricePastStroke;
	[SerializeField]
	private Sprite coinSprite;
	[SerializeField]
	private Sprite ticketSprite;
	[SerializeField]
	private Sprite packSprite;
	
	/// <summary>
	/// Assigned from code rather than the inspector. Refresh and every purchase method read it, so
	/// it must be set before they are called.
	/// </summary>
	[NonSerialized]
	public ShopPack shopPack;

	/// <summary>
	/// Template pack resolved from shopPack.articlePack and cached here by SetAmount or
	/// ConfirmPurchaseUI. AddPurchasedPack generates the granted pack from it, and DelayedRewards
	/// waits on the open-pack lock only while it is non-null.
	/// </summary>
	[NonSerialized]
	public CardPack cardPack;

	/// <summary>
	/// Optional owning view: it loses focus while the confirm dialog is open and regains it
	/// afterwards, and its promo banners decide whether DelayedRewards returns to the main HUD.
	/// </summary>
	[NonSerialized]
	public ShopView shopView;

	/// <summary>
	/// Set while a real-money purchase is pending, so a second accept does not start another store
	/// request or add another OnPurchaseSuccess handler.
	/// </summary>
	bool IsWaitingForPurchaseAnswer = false;
	
	void Awake ()
	{
		Reset();
	}
	
	/// <summary>
	/// Hides every optional element, so after Awake only the parts later set by Refresh or the Set
	/// methods are visible.
	/// </summary>
	private void Reset()
	{
		nameLabel.enabled = false;
		image.enabled = false;
		badge.enabled = false;
		badgeLabel.enabled = false;
		sticker.enabled = false;
		stickerLabel.enabled = false;
		amountLabel.enabled = false;
		amountPastLabel.enabled = false;
		amountPastStroke.enabled = false;
		priceLabel.enabled = false;
		priceIcon.enabled = false;
		pricePastLabel.enabled = false;
		pricePastIcon.enabled = false;
		pricePastStroke.enabled = false;
	}
	
	/// <summary>
	/// Does nothing when shopPack is null. It only enables elements and never disables them, so
	/// values from an earlier Refresh that are now empty (badge, sticker, past price) stay on
	/// screen.
	/// </summary>
	public void Refresh()
	{
		if (shopPack != null)
		{
			SetName(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(shopPack.displayName));
			
			int amount;
			int pastAmount;
			shopPack.GetArticleAmount(out amount, out pastAmount);
			SetAmount(shopPack.shopCategory == ShopCategoryEnum.Coins, amount, pastAmount);
			
			SetImage(shopPack.displayedImage);
			
			SetBadge(shopPack.badge);
			
			SetSticker(shopPack.sticker, shopPack.stickerColor);

			switch (shopPack.priceType)
			{
				case CurrencyTypeEnum.Coin:
				SetPriceCoin((int)shopPack.price, (int)shopPack.pastPrice);
				break;
				
				case CurrencyTypeEnum.Ticket:
				SetPriceTicket((int)shopPack.price, (int)shopPack.pastPrice);
				break;
				
				case CurrencyTypeEnum.Dollar:
					// An empty store price falls back to the pack's own price formatted as
					// currency. The struck past price is left empty when price and pastPrice are
					// equal.
					string localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(shopPack.identificationtName);
					string priceString = localizedPrice.Length > 0 ? localizedPrice : Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrencyWithSign(shopPack.price);
					string pricePast = shopPack.price != shopPack.pastPrice ? Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrencyWithSign(shopPack.pastPrice) : string.Empty;
				SetPriceMoney(priceString, pricePast);
				break;
				
				case CurrencyTypeEnum.None:
				SetPriceFree();
				break;
			}
		}
	}

	public void SetName(string name)
	{
		nameLabel.text = name;
		nameLabel.enabled = true;
	}

	/// <summary>
	/// Also sets the coin sprite as the main image; SetTicket and SetPack work the same way with
	/// their own sprites.
	/// </summary>
	public void SetCoin(int amount, int pastAmount = 0)
	{
		SetAmount(true, amount, pastAmount);
		SetImage(coinSprite);
	}

	public void SetTicket(int amount, int pastAmount = 0)
	{
		SetAmount(false, amount, pastAmount);
		SetImage(ticketSprite);
	}
	
	public void SetPack(int amount = 1, int pastAmount = 1)
	{
		SetAmount(false, amount, pastAmount);
		SetImage(packSprite);
	}

	/// <summary>
	/// Bundles list only the kinds of item they contain, with no counts: a bundle with cards and
	/// coins shows the cards word, " + ", then the coins word. The early return means bundles never
	/// show a past amount.
	/// </summary>
	public void SetAmount(bool isCoins, int amount = 1, int pastAmount = 1)
	{
		if (shopPack != null && shopPack.shopCategory == ShopCategoryEnum.Bundle)
		{
			amountLabel.text = string.Empty;

			if (shopPack.articlePack != string.Empty)
			{
				if (amountLabel.text != string.Empty)
					amountLabel.text += " + ";

				amountLabel.text += Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__cards");
			}

			if (shopPack.articleAmountCoins > 0)
			{
				if (amountLabel.text != string.Empty)
					amountLabel.text += " + ";

				amountLabel.text += Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__coins");
			}

			if (shopPack.articleAmountTickets > 0)
			{
				if (amountLabel.text != string.Empty)
					amountLabel.text += " + ";

				amountLabel.text += Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__tickets");
			}

			amountLabel.enabled = true;
			return;
		}

		else
		{
			// Coins use the game-currency number format, while tickets use a plain integer.
			if (isCoins)
				amountLabel.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrency(amount) + " " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__coins");
			else
				amountLabel.text = amount.ToString() + " " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__tickets");
		}
			
		// For card packs the label is replaced by the card count. If no pack can be resolved, the
		// label keeps its text but is never enabled here.
		if (shopPack != null && shopPack.shopCategory == ShopCategoryEnum.CardsPack)
		{
			if (shopPack.articlePack != string.Empty)
			{
				// An unknown pack ID falls back to a random Reward pack, so the count shown, the
				// dialog text and the granted pack all come from that same fallback.
				CardPack cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				if (cardPack == null)
				cardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
				
				if (cardPack != null)
				{
					this.cardPack = cardPack;
						
					// Scales the count by player level: a pack with total 10 and a multiplier of
					// 1.5 shows "15" cards.
					float packMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
					
					amountLabel.text = Mathf.RoundToInt(cardPack.total * packMultiplier).ToString() + " " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__cards");
					amountLabel.enabled = true;
				}
			}
		}
		else
		{
			amountLabel.enabled = true;
		}
			
		// A zero past amount, or one equal to the current amount, shows no discount. The struck
		// past amount is enabled only when a shopPack is set and it is not a card pack, so SetCoin
		// and SetTicket used without a shopPack only fill in its text.
		if (pastAmount > 0 && amount != pastAmount)
		{
			if (isCoins)
				amountPastLabel.text = Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrency(pastAmount);
			else
				amountPastLabel.text = pastAmount.ToString();
			
			if (shopPack != null && shopPack.shopCategory != ShopCategoryEnum.CardsPack)
			{
				amountPastLabel.enabled = true;
				amountPastStroke.enabled = true;
			}
		}
	}
	
	public void SetImage(string spritePath)
	{
		// A path that does not load leaves the current image and its enabled state unchanged.
		Sprite sprite = Resources.Load<Sprite>(spritePath);
		if (sprite != null)
		{
			SetImage(sprite);
		}
	}
	
	public void SetImage(Sprite sprite)
	{
		image.sprite = sprite;
		image.enabled = true;
	}

	public void SetBadge(string name)
	{
		if (name != string.Empty)
		{
			badgeLabel.text = name;
			badgeLabel.enabled = true;
			badge.enabled = true;
		}
	}

	public void SetSticker(string name, string hexcolor)
	{
		// Blue is used when hexcolor is empty; otherwise ColorUtility.TryParseHtmlString sets the
		// colour. The sticker itself appears only when its name is non-empty.
		Color color = Color.blue;
		if(hexcolor != string.Empty)
		{
		    ColorUtility.TryParseHtmlString(hexcolor,out color);			
		}
		SetSticker(name,color);
	}

	public void SetSticker(string name, Color color)
	{
		if (name != string.Empty)
		{
			stickerLabel.text = name;
			stickerLabel.enabled = true;
			sticker.color = color;
			sticker.enabled = true;
		}
	}

	public void SetPriceCoin(int price, int pastPrice = 0)
	{
		SetPriceAmount(price, pastPrice, coinSprite);
	}

	public void SetPriceTicket(int price, int pastPrice = 0)
	{
		SetPriceAmount(price, pastPrice, ticketSprite);
	}

	/// <summary>
	/// Unlike SetPriceAmount, the past label is enabled even when pastPrice is empty, and no strike
	/// stroke or icon is shown.
	/// </summary>
	public void SetPriceMoney(string price, string pastPrice = "0")
	{
		priceLabel.text = price;
		priceLabel.enabled = true;

		pricePastLabel.text = pastPrice;
		pricePastLabel.enabled = true;
	}

	public void SetPriceFree()
	{
		// Free packs show a localized message in place of a price.
		priceLabel.text = Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("tapjoy__card__message");
		priceLabel.enabled = true;
	}

	/// <summary>
	/// Accepts int or float by boxing and casting. Any other T fails the cast, and a float T is
	/// detected through the price argument alone, so both arguments must share the same type.
	/// </summary>
	private void SetPriceAmount<T>(T price, T pastPrice, Sprite sprite = null)
	{
		int intPrice;
		float floatPrice;
		int intPastPrice;
		float floatPastPrice;

		if (price is float)
		{
			floatPrice = (float)(object)price;
			intPrice = (int)floatPrice;
		}
		else
		{
			intPrice = (int)(object)price;
			floatPrice = intPrice;
		}

		if (price is float)
		{
			floatPastPrice = (float)(object)pastPrice;
			intPastPrice = (int)floatPastPrice;
		}
		else
		{
			intPastPrice = (int)(object)pastPrice;
			floatPastPrice = intPastPrice;
		}

		if (price is float)
		{
			priceLabel.text = floatPrice.ToString("0.00");
		}
		else
		{
			priceLabel.text = intPrice.ToString();
		}
		priceLabel.enabled = true;

		// With a sprite the currency icon is shown; without one the text gets a "$ " prefix, for
		// example "$ 4.99" for the float 4.99.
		if (sprite)
		{
			priceIcon.sprite = sprite;
			priceIcon.enabled = true;
		}
		else
		{
			priceLabel.text = "$ " + priceLabel.text;
		}

		// Example: price 80 and past price 100 show "80" beside a struck "100", each with the same
		// icon.
		if (floatPastPrice > 0 && floatPrice != floatPastPrice)
		{
			if (pastPrice is float)
			{
				pricePastLabel.text = floatPastPrice.ToString("0.00");
			}
			else
			{
				pricePastLabel.text = intPastPrice.ToString();
			}
			pricePastLabel.enabled = true;
			pricePastStroke.enabled = true;

			if (sprite)
			{
				pricePastIcon.sprite = sprite;
				pricePastIcon.enabled = true;
			}
			else
			{
				pricePastLabel.text = "$ " + pricePastLabel.text;
			}
		}
	}

	public void ConfirmPurchaseUI()
	{
		// Inactive packs, packs above the player's level and packs for another season return
		// silently, with no dialog and no analytics.
		if (shopPack.isActive == false)
			return;

		if (shopPack.levelUnlock > Account.Instance.PlayerLevel)
			return;
		if (shopPack.seasonal != string.Empty && shopPack.seasonal != SeasonalManager.Instance.Seasonal)
		{
			return;
		}

		if (shopView != null)
		{
			shopView.ViewLostFocus();
		}
		
		Evrivik.RCTM.L10N.Localization loc = Evrivik.RCTM.L10N.Localization.Instance;
		
		// The accept and close callbacks both restore shopView focus, which balances the
		// ViewLostFocus above.
		ShopDialog dialog = new ShopDialog(loc.GetLocalizedString("shop_button__confirm_purchase_message"), this);
		dialog.title = loc.GetLocalizedString("shop_button__confirm_purchase_title");
		dialog.acceptButtonString = loc.GetLocalizedString("shop_button__button__confirm_purchase");
		dialog.acceptButtonCallback = ApplyPurchase;
		dialog.acceptButtonCallbackData = null;
		dialog.closeButtonCallback = CancelPurchase;
		// The category is passed as boxed data, and CancelPurchase unboxes it to pick the ticket
		// cancel hook.
		dialog.closeButtonCallbackData = shopPack.shopCategory;
		
		if (shopPack.priceType == CurrencyTypeEnum.Coin)
			dialog.coinIconEnabled = true;
		
		if (shopPack.priceType == CurrencyTypeEnum.Ticket)
			dialog.ticketIconEnabled = true;
		
		// Copies the shown price text, so Refresh must already have filled priceLabel.
		dialog.cost = priceLabel.text;
		
		// For card packs the default message is replaced by a count line plus at most one
		// guaranteed-rarity line: only the first match in Legendary, Epic, Rare order that is both
		// above zero and unlocked.
		if (shopPack.articlePack != string.Empty)
		{
			if (cardPack == null)
			{
				CardPack cardPack = CardPack.GetCardPackOfPackId(shopPack.articlePack);
				if (cardPack == null)
					cardPack = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Reward);
				
				if (cardPack != null)
				{
					this.cardPack = cardPack;
				}
			}

			if (cardPack != null)
			{
				float packMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPack);
				
				dialog.message = string.Empty;

				string line = string.Format(loc.GetLocalizedString("shop_button__confirm_purchase__card_pack__main"), Mathf.RoundToInt(cardPack.total * packMultiplier));
				// Any formatted line that still contains a brace is left out of the message.
				if (!line.Contains("{"))
					dialog.message += line + "\n";

				if (cardPack.forcedLegendary > 0 && PlayerLevel.IsCardRarityUnlocked(CardRarityEnum.Legendary))
				{
					int amount = Mathf.RoundToInt(cardPack.forcedLegendary * packMultiplier * cardPack.forcedLegendaryMultiplier);
					// The guaranteed count is scaled twice: 2 forced cards with pack multiplier 1
					// and rarity multiplier 1.5 gives 3, which takes the plural rarity name; 1 or
					// less takes the singular.
					line = string.Format(loc.GetLocalizedString("shop_button__confirm_purchase__card_pack__contents"), amount, amount <= 1 ? Evrivik.RCTM.L10N.EnumToStringConverter.GetStringValueForCardRarity(CardRarityEnum.Legendary) : Evrivik.RCTM.L10N.EnumToStringConverter.GetPluralStringValueForCardRarity(CardRarityEnum.Legendary));
					if (!line.Contains("{"))
						dialog.message += line;
				}

				else if (cardPack.forcedEpic > 0 && PlayerLevel.IsCardRarityUnlocked(CardRarityEnum.Epic))
				{
					int amount = Mathf.RoundToInt(cardPack.forcedEpic * packMultiplier * cardPack.forcedEpicMultiplier);
					line = string.Format(loc.GetLocalizedString("shop_button__confirm_purchase__card_pack__contents"), amount, amount <= 1 ? Evrivik.RCTM.L10N.EnumToStringConverter.GetStringValueForCardRarity(CardRarityEnum.Epic) : Evrivik.RCTM.L10N.EnumToStringConverter.GetPluralStringValueForCardRarity(CardRarityEnum.Epic));
					if (!line.Contains("{"))
						dialog.message += line;
				}

				else if (cardPack.forcedRare > 0 && PlayerLevel.IsCardRarityUnlocked(CardRarityEnum.Rare))
				{
					int amount = Mathf.RoundToInt(cardPack.forcedRare * packMultiplier * cardPack.forcedRareMultiplier);
					line = string.Format(loc.GetLocalizedString("shop_button__confirm_purchase__card_pack__contents"), amount, amount <= 1 ? Evrivik.RCTM.L10N.EnumToStringConverter.GetStringValueForCardRarity(CardRarityEnum.Rare) : Evrivik.RCTM.L10N.EnumToStringConverter.GetPluralStringValueForCardRarity(CardRarityEnum.Rare));
					if (!line.Contains("{"))
						dialog.message += line;
				}
			}
		}

		// Trims the text, then adds tickets and coins each on their own line after whatever
		// message is already there, tickets first.
		if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
		{
            dialog.message = dialog.message.TrimStart();

            if (shopPack.articleAmountTickets > 0)
			{
				dialog.message = dialog.message.TrimEnd();
				dialog.message += "\n";
                dialog.message += shopPack.articleAmountTickets.ToString() + " " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__tickets");
			}
			
			if (shopPack.articleAmountCoins > 0)
			{
				dialog.message = dialog.message.TrimEnd();
				dialog.message += "\n";
				dialog.message += Evrivik.RCTM.L10N.Localization.Instance.StringFormatGameCurrency(shopPack.articleAmountCoins) + " " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("shop_button__coins");
			}
		}
		
        AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseLookEventName, new Dictionary<string, object>()
        {
            {"purchaseLookProductID", shopPack.identificationtName}
        });

		// Puts the dialog on the DIALOG_3 layer; nothing else happens until one of its buttons
		// fires.
		ViewManager.Instance.AddView(ViewLayers.DIALOG_3, dialog);
	}
	
	public void OpenOfferWallUI()
	{
		RewardVideosManager.Instance.ShowOfferWall();

		AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseLookEventName, new Dictionary<string, object>()
		{
			{"purchaseLookProductID", "TapjoyOfferWall"}
		});

		AnalyticsWrapper.SendTapjoyEvent("PurchaseLook", "PurchaseLookProductID", "OfferWall", 0);
	}
	
	private void ApplyPurchase(object data)
	{
		// Currency payments grant at once, and only if the wallet could take the price. A failed
		// charge grants nothing, but the "Yes" analytics event below is still sent.
		// CurrencyTypeEnum.None starts no purchase here.
		switch (shopPack.priceType)
		{
			case CurrencyTypeEnum.Coin:
			if (Wallet.Instance.ConsumeSoftCurrency((int)shopPack.price))
			{
				ViewManager.Instance.AddView(ViewLayers.PURCHASE_WAIT, null);
				AddPurchasedPack();
			}
			break;
			
			case CurrencyTypeEnum.Ticket:
			if (Wallet.Instance.ConsumeHardCurrency((int)shopPack.price))
			{
				ViewManager.Instance.AddView(ViewLayers.PURCHASE_WAIT, null);
				AddPurchasedPack();
			}
			break;
			
			case CurrencyTypeEnum.Dollar:
			if (!IsWaitingForPurchaseAnswer)
			{
				IsWaitingForPurchaseAnswer = true;

				ViewManager.Instance.AddView(ViewLayers.PURCHASE_WAIT, null);
				
				// The handler is added before the purchase starts, so a result raised during
				// PurchaseItem is still received.
				InAppPurchaseManager.Instance.OnPurchaseSuccess += OnPurchaseSuccess;
				InAppPurchaseManager.Instance.PurchaseItem(shopPack.identificationtName, shopView);
			}
			break;
		}

        // Sent on every accept, whatever the result of the payment.
        AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseClickEventName, new Dictionary<string, object>()
        {
            {"purchaseClickProductID", shopPack.identificationtName},
            { "purchaseClickPlayerLevel",  Account.Instance.PlayerLevel},
            { "purchaseClickAnswer", "Yes"}
        });

		if (shopView != null)
		{
			shopView.ViewGainedFocus();
		}
	}

	private void CancelPurchase(object data)
	{
		if (data != null)
		{
			// Converts the boxed category back to the enum; a null data only restores focus.
			ShopCategoryEnum shopCategory = (ShopCategoryEnum)(int)data;

			if (shopCategory == ShopCategoryEnum.Tickets)
			RewardVideosManager.Instance.ShowInAppPurchaseCancelHook();

            AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseClickEventName, new Dictionary<string, object>()
            {
                {"purchaseClickProductID", shopPack.identificationtName},
                { "purchaseClickPlayerLevel", Account.Instance.PlayerLevel},
                { "purchaseClickAnswer", "No"}
            });

			AnalyticsWrapper.SendTapjoyEvent("PurchaseClick", shopCategory.ToString(), "PurchaseClickAnswer: No", 0);
		}
		
		if (shopView != null)
		{
			shopView.ViewGainedFocus();
		}
	}
	
	private void OnPurchaseSuccess(string productID, bool success)
	{
		// The event is shared by all buttons, so results for other product IDs are ignored and
		// leave this handler subscribed.
		if (shopPack.identificationtName == productID)
		{
			InAppPurchaseManager.Instance.OnPurchaseSuccess -= OnPurchaseSuccess;
			
			if (success)
			{
				Shop.Instance.HasPurchasedItem = true;
				
				AddPurchasedPack();
			}
			else
			{
				// A failed store purchase only removes the wait view; a successful one leaves its
				// removal to the end of DelayedRewards.
				ViewManager.Instance.RemoveView(ViewLayers.PURCHASE_WAIT);
			}
			
			IsWaitingForPurchaseAnswer = false;
		}
	}
	
	private void AddPurchasedPack()
	{
		// Set before any grant so DelayedRewards holds its currency effects until the lock is
		// cleared. DelayedRewards clears it at its end.
		MainHUDView.triggerOpenPackCeremonyLock = true;

		// Each grant step has its own try block, so an exception in one step does not stop the
		// steps after it.
		try
		{
            Shop.Instance.AddPurchasedPack(shopPack.identificationtName);
        }
		catch (Exception e)
		{
			
		}
		
		int lastSoftCurrency = 0;
		try
		{
			if (shopPack.articleAmountCoins > 0)
			{
				// Keeps the balance from before the grant so the HUD can count up from the old
				// value to the new one.
				lastSoftCurrency = Wallet.Instance.SoftCurrency;
				
				int amount;
				int pastAmount;				
				// Bundles grant their stored article amount. Other categories take the current
				// amount from GetArticleAmount.
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					amount = shopPack.articleAmountCoins;
				}
				else
				{
					shopPack.GetArticleAmount(out amount, out pastAmount);
				}
				Wallet.Instance.AddSoftCurrency(amount);
			}
		}
		catch (Exception e)
		{
			
		}
		
		int lastHardCurrency = 0;
		try
		{
			if (shopPack.articleAmountTickets > 0)
			{
				lastHardCurrency = Wallet.Instance.HardCurrency;
				
				int amount;
				if (shopPack.shopCategory == ShopCategoryEnum.Bundle)
				{
					amount = shopPack.articleAmountTickets;
				}
				else
				{
					int pastAmount;
					shopPack.GetArticleAmount(out amount, out pastAmount);
				}
				Wallet.Instance.AddHardCurrency(amount, true);
			}
		}
		catch (Exception e)
		{
			
		}
			
		try
		{
			// Builds a new pack from the cached template and dispatches it to be opened.
			if (shopPack.articlePack != string.Empty && cardPack != null)
			{
				CardPack newCardPack = new CardPack();
				newCardPack.Generate(cardPack);
				
				EventSystem.Dispatch(UIEvent.OpenPackPressed, newCardPack, false);
			}
		}
		catch (Exception e)
		{
			
		}

		// Runs through CoroutineRunner instead of this component's StartCoroutine.
		CoroutineRunner.RunCoroutine(DelayedRewards(shopPack, lastSoftCurrency, lastHardCurrency));
	}

	private IEnumerator DelayedRewards(ShopPack shopPack, int lastSoftCurrency, int lastHardCurrency)
	{
		MainHUDView mainHUDView;

		// Waits frame by frame only when a card pack was granted, until
		// triggerOpenPackCeremonyLock reads false.
		while (shopPack.articlePack != string.Empty && cardPack != null && MainHUDView.triggerOpenPackCeremonyLock == true)
		{
			yield return null;
		}

		if (shopPack.articleAmountCoins > 0 || shopPack.articleAmountTickets > 0)
		{
			if (shopPack.articleAmountCoins > 0)
			{
				mainHUDView = FindObjectOfType<MainHUDView>();
				if (mainHUDView)
				{
					// Animates the HUD counter from the saved balance to the current one, starting
					// at this button's position.
					mainHUDView.StartRefreshLerpSoftCurrency(transform.position, lastSoftCurrency, Wallet.Instance.SoftCurrency);
				}
				CelebrationManager.celebrationFXManager.PlayShopItemCoinsVFX(coinsVFX);
			}

			if (shopPack.articleAmountTickets > 0)
			{
				mainHUDView = FindObjectOfType<MainHUDView>();
				if (mainHUDView)
				{
					mainHUDView.StartRefreshLerpHardCurrency(transform.position, lastHardCurrency, Wallet.Instance.HardCurrency);
				}
				CelebrationManager.celebrationFXManager.PlayShopItemTicketsVFX(ticketsVFX);
			}

			// Waits one frame after starting the effects before polling IsPlayingVFX.
			yield return null;

			while (CelebrationManager.celebrationFXManager.IsPlayingVFX())
			{
				yield return null;
			}
		}

		if (shopView != null && shopView.shopPromo)
		{
			bool hasBanners = false;
			// Checks whether the purchased product is one of the promo's banners by linear search
			// of its names.
			for (int i = 0; i < shopView.shopPromo.bannerNames.Length; ++i)
			{
				if (shopView.shopPromo.bannerNames[i] == shopPack.identificationtName)
				{
					hasBanners = true;
					break;
				}
			}

			if (hasBanners)
			{
				// After a one-second pause, leaves the result screen, restores the main HUD and
				// background, and returns to the normal game state.
				yield return new WaitForSeconds(1.0f);

				ViewManager.Instance.RemoveView(ViewLayers.PLAYER_RESULT);

				ViewManager.Instance.AddView(ViewLayers.MAIN_GAME_HUD);
				ViewManager.Instance.AddView(ViewLayers.BACKGROUND_2);
				EventSystem.Dispatch(GameStateEvent.NormalGameState);
			}
		}

		// Always releases the lock and removes the wait view at the end, whatever path was taken.
		MainHUDView.triggerOpenPackCeremonyLock = false;

		ViewManager.Instance.RemoveView(ViewLayers.PURCHASE_WAIT);
	}
}
