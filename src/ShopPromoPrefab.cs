using System.Reflection;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// What the HUD and shop prefabs hold on their promo carousel, which is not written: one banner a
/// promotion under the carousel's content, named in bannerNames after the pack it sells or the
/// season it belongs to, each holding its own card view and texts. The shop's carousel points to
/// its shop; the HUD's points to none, since the shop is a prefab of its own.
/// </summary>
public static class ShopPromoPrefab
{
	private static readonly string[] BannerNames = { "CardPack_Welcome", "Xmas", "Valentine", "Easter" };
	private static readonly string[][] BannerParts =
	{
		new[] { "promoWelcomeCardView", "promoWelcomeTitle", "promoWelcomeSticker", "promoWelcomeCoins", "promoWelcomeTickets", "promoWelcomeCards", "promoWelcomeEndsIn" },
		new[] { "promoXmasCardView", "promoXmasTitle", "promoXmasSticker" },
		new[] { "promoVltineCardView", "promoVltineTitle", "promoVltineSticker" },
		new[] { "promoEasterCardView", "promoEasterTitle", "promoEasterSticker" }
	};

	public static void AddTo(ShopPromo promo)
	{
		if (promo.shopView != null && !promo.transform.IsChildOf(promo.shopView.transform))
		{
			promo.shopView.gameObject.SetActive(false);
			Object.Destroy(promo.shopView.gameObject);
			promo.shopView = null;
		}
		if (promo.bannerNames.Length > 0)
		{
			return;
		}
		Transform content = ((Component)Get(promo, "promotionContent")).transform;
		promo.bannerNames = BannerNames;
		promo.banners = new GameObject[BannerNames.Length];
		for (int i = 0; i < BannerNames.Length; i++)
		{
			GameObject banner = new GameObject("banner_" + BannerNames[i]);
			banner.transform.SetParent(content, false);
			foreach (string part in BannerParts[i])
			{
				((Component)Get(promo, part)).transform.SetParent(banner.transform, false);
			}
			promo.banners[i] = banner;
		}
	}

	private static object Get(ShopPromo promo, string name)
	{
		return typeof(ShopPromo).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(promo);
	}
}
