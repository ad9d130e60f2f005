/*
 * Drives the shop's promotion carousel, a horizontal ScrollRect whose active child banners are
 * evenly spaced along the scrollbar. RefreshPromotionPanel shows the banners that match the
 * current seasonal event or an available shop pack, fills the seasonal and welcome promo texts,
 * and rewinds to the first banner. SetPromotionIndex only records a target scrollbar value, and
 * Update animates toward it. Update also auto-advances with wrap-around after five idle seconds
 * and refreshes the welcome-pack countdown once a second. Drag end, the arrow buttons and a banner
 * click all go through the same index held in currentPromotionIndex.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{

public class ShopPromo : MonoBehaviour
{

   
	
	[SerializeField] 
	private GameObject		promoParent;
	[SerializeField]
	private ScrollRect		promotionScrollRect;
	[SerializeField] 
	private RectTransform	promotionContent;
	[SerializeField]
	private Button			nextPromotion;
	[SerializeField]
	private Button			prevPromotion;
	/// <summary>
	/// Parallel to banners: entry i names the seasonal id or pack id that banners[i] advertises.
	/// Loops index banners with bannerNames.Length, so banners must be at least as long.
	/// </summary>
	public string[]			bannerNames;
	public GameObject[]		banners;

	[SerializeField] 
	private ShopButton			promoXmasCardView;
	[SerializeField]
	private Text				promoXmasTitle;
	[SerializeField]
	private Text				promoXmasSticker;

	[SerializeField] 
	private ShopButton			promoVltineCardView;
	[SerializeField]
	private Text				promoVltineTitle;
	[SerializeField]
	private Text				promoVltineSticker;
	
	[SerializeField] 
	private ShopButton			promoEasterCardView;
	[SerializeField]
	private Text				promoEasterTitle;
	[SerializeField]
	private Text				promoEasterSticker;

	[SerializeField] 
	private ShopButton			promoWelcomeCardView;
	[SerializeField]
	private Text				promoWelcomeTitle;
	[SerializeField]
	private Text				promoWelcomeSticker;
	[SerializeField]
	private Text				promoWelcomeCoins;
	[SerializeField]
	private Text				promoWelcomeTickets;
	[SerializeField]
	private Text				promoWelcomeCards;
	[SerializeField]
	private Text				promoWelcomeEndsIn;
	
	public ShopView				shopView;

	/// <summary>
	/// Index among the currently active banners only, not an index into banners.
	/// </summary>
	private int					currentPromotionIndex;
	private float				currentPromotionStart;
	private float				currentPromotionEnd;
	/// <summary>
	/// Seconds since the current animation began. At 1 or above the carousel is idle.
	/// </summary>
	private float				currentPromotionLerp;
	/// <summary>
	/// Idle seconds counted since the last animation finished, compared against 5 to trigger
	/// auto-advance.
	/// </summary>
	private float				currentPromotionCycling;
	/// <summary>
	/// Multiplies the lerp time. At 5 the move completes after 0.2 seconds; at 1 it takes the full
	/// second.
	/// </summary>
	private float				currentPromotionSpeed = 1;

	private float				nextTime;
	private bool				firstUpdate = true;

	/// <summary>
	/// The shopCategory parameter is not read. Every banner is hidden first, so only the banners
	/// that match below end up visible.
	/// </summary>
	public void RefreshPromotionPanel(ShopCategoryEnum shopCategory = ShopCategoryEnum.None)
	{
		int len = this.bannerNames.Length;
		for (int i = 0; i < len; i++)
		{
			if (this.banners[i])
			{
				this.banners[i].SetActive(false);
			}
		}

		int index = 0;
        // Only the first name equal to the seasonal id is considered; the break at the end stops
        // the search even when that banner slot is empty.
        if (SeasonalManager.Instance.Seasonal != string.Empty)
        {
			len = this.bannerNames.Length;
            for (int i = 0; i < len; i++)
            {
                if (this.bannerNames[i] == SeasonalManager.Instance.Seasonal)
                {
                    if (this.banners[i])
                    {
                        this.banners[i].SetActive(true);
						index++;

						if (this.shopView)
						{
							int len0 = this.shopView.shopButtons.Count;
							for (int j = 0; j < len0; j++)
							{
								if (this.shopView.shopButtons[j].shopPack.seasonal == this.bannerNames[i])
								{
									if (this.shopView.shopButtons[j].gameObject.activeSelf)
									{
										// SetAsFirstSibling is applied in processing order, so a
										// banner handled later lands ahead of earlier ones in the
										// carousel.
										this.banners[i].transform.SetAsFirstSibling();
									}
									break;
								}
							}
						}
                    }
					break;
                }
            }
        }

        // A banner can be activated here as well as by the seasonal pass; index is only checked
        // for being above zero, so double counting does not matter.
        var packs = Shop.Instance.GetShopPacks(this.bannerNames);
		len = packs.Count;
		for (int i = 0; i < len; i++)
		{
			ShopPack pack = packs[i];
			int len0 = this.bannerNames.Length;
			for (int j = 0; j < len0; j++)
			{
				if (pack.identificationtName == this.bannerNames[j] && this.banners[j])
				{
					this.banners[j].SetActive(true);
					index++;

					if (this.shopView)
					{
						int len1 = this.shopView.shopButtons.Count;
						for (int k = 0; k < len1; k++)
						{
							if (this.shopView.shopButtons[k].shopPack.identificationtName == this.bannerNames[j])
							{
								if (this.shopView.shopButtons[k].gameObject.activeSelf)
								{
									this.banners[j].transform.SetAsFirstSibling();
								}
								break;
							}
						}
					}
				}
			}
		}

		// A fast speed, so the rewind by SetPromotionIndex(0) at the end of this method finishes
		// in about 0.2 seconds.
		this.currentPromotionSpeed = 5f;

		ShopPack xmasShopPack = null;
		CardPack xmasCardPack = null;
        if (this.promoXmasCardView || this.promoWelcomeCoins || this.promoWelcomeTickets || this.promoWelcomeCards)
        {
			xmasShopPack = Shop.GetShopPackOfId("CardPack_Xmas");
			xmasCardPack = CardPack.GetCardPackOfPackId("Pack_Special_Christmas");
		}
		if (this.promoXmasCardView)
		{
			// A card view whose shop pack or card pack cannot be found is hidden rather than left
			// showing stale data.
			if (xmasShopPack != null && xmasCardPack != null)
			{
				this.promoXmasCardView.shopPack = xmasShopPack;
				this.promoXmasCardView.Refresh();
			}
			else
			{
				this.promoXmasCardView.gameObject.SetActive(false);
			}
		}
		if (this.promoXmasTitle)
		{
			this.promoXmasTitle.text = Localization.Instance.GetLocalizedString("shop_promo__title__xmas");
		}
		if (this.promoXmasSticker)
		{
			this.promoXmasSticker.text = string.Format(Localization.Instance.GetLocalizedString("shop_promo__sticker__xmas"), 10);
		}

		ShopPack vltineShopPack = null;
		CardPack vltineCardPack = null;
		if (this.promoVltineCardView || this.promoWelcomeCoins || this.promoWelcomeTickets || this.promoWelcomeCards)
        {
			vltineShopPack = Shop.GetShopPackOfId("CardPack_Valentine");
			vltineCardPack = CardPack.GetCardPackOfPackId("Pack_Special_Valentine");
		}
		if (this.promoVltineCardView)
		{
			if (vltineShopPack != null && vltineCardPack != null)
			{
				this.promoVltineCardView.shopPack = vltineShopPack;
				this.promoVltineCardView.Refresh();
			}
			else
			{
				this.promoVltineCardView.gameObject.SetActive(false);
			}
		}
		if (this.promoVltineTitle)
		{
			this.promoVltineTitle.text = Localization.Instance.GetLocalizedString("shop_promo__title__vltine");
		}
		if (this.promoVltineSticker)
		{
			this.promoVltineSticker.text = string.Format(Localization.Instance.GetLocalizedString("shop_promo__sticker__vltine"), 15);
		}

		ShopPack easterShopPack = null;
		CardPack easterCardPack = null;
		if (this.promoEasterCardView || this.promoWelcomeCoins || this.promoWelcomeTickets || this.promoWelcomeCards)
        {
			easterShopPack = Shop.GetShopPackOfId("CardPack_Easter");
			easterCardPack = CardPack.GetCardPackOfPackId("Pack_Special_Easter");
		}
		if (this.promoEasterCardView)
		{
			if (easterShopPack != null && easterCardPack != null)
			{
				this.promoEasterCardView.shopPack = easterShopPack;
				this.promoEasterCardView.Refresh();
			}
			else
			{
				this.promoEasterCardView.gameObject.SetActive(false);
			}
		}
		if (this.promoEasterTitle)
		{
			this.promoEasterTitle.text = Localization.Instance.GetLocalizedString("shop_promo__title__easter");
		}
		if (this.promoEasterSticker)
		{
			this.promoEasterSticker.text = string.Format(Localization.Instance.GetLocalizedString("shop_promo__sticker__easter"), 15);
		}

		ShopPack welcomeShopPack = Shop.GetShopPackOfId("CardPack_Welcome");
		CardPack welcomeCardPack = CardPack.GetCardPackOfPackId("Pack_BundleStarter");
		if (this.promoWelcomeCardView)
		{
			if (welcomeShopPack != null && welcomeCardPack != null)
			{
				this.promoWelcomeCardView.shopPack = welcomeShopPack;
				this.promoWelcomeCardView.Refresh();
			}
			else
			{
				this.promoWelcomeCardView.gameObject.SetActive(false);
			}
		}
		if (this.promoWelcomeTitle)
		{
			this.promoWelcomeTitle.text = Localization.Instance.GetLocalizedString("shop_promo__title__welcome");
		}
		if (this.promoWelcomeSticker)
		{
			this.promoWelcomeSticker.text = string.Format(Localization.Instance.GetLocalizedString("shop_promo__sticker__welcome"), 75);
		}
		// Welcome amount texts are filled only when both welcome packs exist, and are cleared
		// otherwise.
		if (welcomeShopPack != null && welcomeCardPack != null)
		{
			if (this.promoWelcomeCoins)
			{
				this.promoWelcomeCoins.text = Localization.Instance.StringFormatGameCurrency(welcomeShopPack.articleAmountCoins) + " " + Localization.Instance.GetLocalizedString("shop_button__coins");
			}
			if (this.promoWelcomeTickets)
			{
				this.promoWelcomeTickets.text = Localization.Instance.StringFormatGameCurrency(welcomeShopPack.articleAmountTickets) + " " + Localization.Instance.GetLocalizedString("shop_button__tickets");
			}
			if (this.promoWelcomeCards)
			{
				// The displayed card count is scaled by the player's level and rounded. For
				// example, a total of 20 with a multiplier of 1.5 shows 30.
				float cardAmountMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(welcomeCardPack);
				this.promoWelcomeCards.text = Localization.Instance.StringFormatGameCurrency(Mathf.RoundToInt(welcomeCardPack.total * cardAmountMultiplier)) + " " + Localization.Instance.GetLocalizedString("shop_button__cards");
			}
		}
		else
		{
			if (this.promoWelcomeCoins)
			{
				this.promoWelcomeCoins.text = string.Empty;
			}
			if (this.promoWelcomeTickets)
			{
				this.promoWelcomeTickets.text = string.Empty;
			}
			if (this.promoWelcomeCards)
			{
				this.promoWelcomeCards.text = string.Empty;
			}
		}

		// Shows the whole promo area only when at least one banner was activated.
		if (this.promoParent)
		{
			this.promoParent.SetActive(index > 0);
		}

		this.SetPromotionIndex(0, false);
    }

	public void UI_EndDrag(BaseEventData data)
	{
		this.SnapToNearest();
	}

	/// <summary>
	/// Example: three active banners give childCountA = 2 and positions 0, 0.5 and 1. A scrollbar
	/// value of 0.7 gives distances 0.7, 0.2 and 0.3, so index 1 is chosen.
	/// </summary>
	private void SnapToNearest()
	{
		// Starts at -1 so that it ends as the index of the last active child; it stays -1 when no
		// child is active.
		int childCountA = -1;
		Transform contentA = this.promotionContent.transform;
		int len0 = contentA.childCount;
		for (int i = 0; i < len0; i++)
		{
			Transform childA = contentA.GetChild(i);
			if (childA.gameObject.activeSelf)
			{
				childCountA++;
			}
		}
		if (childCountA != -1)
		{
			Transform snapDestination = null;
			int bestIndex = -1;
			float bestDistance = 0f;
			int childCount = 0;
			int len1 = contentA.childCount;
			for (int i = 0; i < len1; i++)
			{
				Transform child = contentA.GetChild(i);
				if (child.gameObject.activeSelf)
				{
					float value = (float)childCount / (float)childCountA;
					float d = Mathf.Abs(value - promotionScrollRect.horizontalScrollbar.value);
					// The first active child is always taken as the starting candidate because
					// bestIndex is still -1.
					if (bestIndex == -1 || d < bestDistance)
					{
						snapDestination = child;
						bestIndex = childCount;
						bestDistance = d;
					}
					childCount++;
				}
			}

			if (snapDestination != null)
			{
				this.currentPromotionSpeed = 5f;
				this.SetPromotionIndex(bestIndex);
			}
		}
	}

	public void UI_NextPromotion()
	{
		this.currentPromotionSpeed = 3f;
		this.SetPromotionIndex(this.currentPromotionIndex + 1);
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick, 1f);
	}

	public void UI_PreviousPromotion()
	{
		this.currentPromotionSpeed = 3f;
		this.SetPromotionIndex(this.currentPromotionIndex - 1);
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick, 1f);
	}

	/// <summary>
	/// Both arrows are hidden first and shown again only when a neighbour exists. With no active
	/// children nothing else changes, so they stay hidden.
	/// </summary>
	private void SetPromotionIndex(int index, bool cycle = false)
	{
		if (this.prevPromotion)
		{
			this.prevPromotion.gameObject.SetActive(false);
		}
		if (this.nextPromotion)
		{
			this.nextPromotion.gameObject.SetActive(false);
		}

		int childCount = -1;
		Transform content = this.promotionContent.transform;
		int len0 = content.childCount;
		for (int i = 0; i < len0; i++)
		{
			Transform child = content.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				childCount++;
			}
		}
		if (childCount != -1)
		{
			if (cycle)
			{
				// Wrapping applies only to auto-advance. Arrow presses and snaps are clamped, so
				// they stop at either end.
				if (index > childCount)
				{
					index = 0;
				}
				else if (index < 0)
				{
					index = childCount;
				}
			}
			
			index = Mathf.Clamp(index, 0, childCount);
			this.currentPromotionIndex = index;
			this.currentPromotionStart = this.promotionScrollRect.horizontalScrollbar.value;
			// With a single active banner, childCount is 0 and the target is position 0.
			this.currentPromotionEnd = childCount > 0 ? (float)index / (float)childCount : 0f;
			// Resetting the lerp restarts the animation in Update from the scrollbar's current
			// value, and resetting cycling restarts the idle timer.
			this.currentPromotionLerp = 0f;
			this.currentPromotionCycling = 0f;

			if (this.prevPromotion && index > 0)
			{
				this.prevPromotion.gameObject.SetActive(true);
			}
			if (this.nextPromotion && index < childCount)
			{
				this.nextPromotion.gameObject.SetActive(true);
			}
		}
    }

	/// <summary>
	/// Maps the current index back to a banner by counting active children in sibling order, then
	/// matches the banner's name against either a pack's id or its seasonal id.
	/// </summary>
	public void UI_ClickPromotion()
	{
		Transform targetPromotion = null;
		Transform content = this.promotionContent.transform;
		int index = 0;

		int len0 = content.childCount;
		for (int i = 0; i < len0; i++)
		{
			Transform child = content.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				if (this.currentPromotionIndex == index)
				{
					targetPromotion = child;
					break;
				}
				index++;
			}
		}

		int bannerIndex = -1;
		if (targetPromotion != null)
		{
			int len1 = this.banners.Length;
			for (int i = 0; i < len1; i++)
			{
				if (this.banners[i].transform == targetPromotion)
				{
					bannerIndex = i;
					break;
				}
			}
		}

		if (bannerIndex != -1)
		{
			if (this.shopView)
			{
				ShopButton button = null;
				int len1 = this.shopView.shopButtons.Count;
				for (int i = 0; i < len1; i++)
				{
					if (this.shopView.shopButtons[i].shopPack.identificationtName == this.bannerNames[bannerIndex] || this.shopView.shopButtons[i].shopPack.seasonal == this.bannerNames[bannerIndex])
					{
						button = this.shopView.shopButtons[i];
						break;
					}
				}
				// With a shop view present, nothing happens when no button matches; the
				// shop-category fallback below is used only when there is no shop view.
				if (button != null)
				{
					button.ConfirmPurchaseUI();
				}
			}
			else
			{
				var packs = Shop.Instance.GetShopPacks(this.bannerNames);
				int len1 = packs.Count;
				for (int i = 0; i < len1; i++)
				{
					ShopPack pack = packs[i];
					if (pack.identificationtName == this.bannerNames[bannerIndex] || pack.seasonal == this.bannerNames[bannerIndex])
					{
						Shop.Instance.OpenShopUi(pack.shopCategory);
						break;
					}
				}
			}
		}
	}

	public void Update()
	{
		if (this.currentPromotionLerp < 1f)
		{
			// The animation ends once the scrollbar equals the target or once a full second has
			// accumulated, whichever comes first.
			if (this.promotionScrollRect.horizontalScrollbar.value != this.currentPromotionEnd)
			{
				this.currentPromotionLerp += Time.deltaTime;
				this.promotionScrollRect.horizontalScrollbar.value = Mathf.Lerp(this.currentPromotionStart, this.currentPromotionEnd, this.currentPromotionSpeed * this.currentPromotionLerp);
			}
			else
			{
				this.currentPromotionLerp = 1f;
				this.currentPromotionCycling = 0f;
			}
		}
		else
		{
			this.currentPromotionCycling += Time.deltaTime;
			// SetPromotionIndex resets the cycling counter, so the next auto-advance waits for the
			// new animation plus another five idle seconds.
			if (this.currentPromotionCycling > 5f)
			{
				this.currentPromotionSpeed = 1f;
				this.SetPromotionIndex(this.currentPromotionIndex + 1, true);
			}
		}

		// firstUpdate makes the countdown appear on the first frame instead of waiting one second.
		if (this.firstUpdate || Time.time >= this.nextTime)
		{
			if (this.promoWelcomeEndsIn)
			{
				TimeSpan? delta = this.GetStarterPackDelta();
				if (delta != null && delta.Value.TotalSeconds >= 0)
				{
					// Hours use TotalHours and so can exceed 23. For example, 1 day, 2 hours and 5
					// minutes shows as 26 and 5.
					this.promoWelcomeEndsIn.text = string.Format
						(
							Localization.Instance.GetLocalizedString("view__main_hud__free_pack__counter_message"),
							(int)delta.Value.TotalHours,
							delta.Value.Minutes
						);
				}
				else
				{
					this.promoWelcomeEndsIn.text = string.Empty;
				}
			}
			this.nextTime = Time.time + 1f;
		}

		this.firstUpdate = false;
	}

	/// <summary>
	/// Returns the time remaining in the starter pack, or null when there is no start time or no
	/// current time.
	/// </summary>
	private TimeSpan? GetStarterPackDelta()
	{
		TimeSpan? delta = null;
		if (Shop.Instance.StarterPackStart != null)
		{
			DateTime? curTime = TimeManager.Instance.GetDateTime();
			if (curTime != null)
			{
				// Example: a start at 10:00, a duration of 60 minutes and a current time of 10:20
				// give 40 minutes remaining.
				delta = ((DateTime)Shop.Instance.StarterPackStart).AddMinutes(Shop.STARTER_PACK_DURATION).Subtract((DateTime)curTime);
				// More than a full duration remaining means the start lies in the future. The
				// start is then moved to now and written back to Shop, so the countdown restarts
				// at the full duration.
				if (delta.Value.TotalMinutes > Shop.STARTER_PACK_DURATION)
				{
					Shop.Instance.StarterPackStart = curTime;
					delta = ((DateTime)Shop.Instance.StarterPackStart).AddMinutes(Shop.STARTER_PACK_DURATION).Subtract((DateTime)curTime);
				}
			}
		}
		return delta;
	}

}

}
