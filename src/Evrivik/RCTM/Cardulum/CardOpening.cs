using System.Collections;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Cardulum
{
	/// <summary>
	/// The pack-opening ceremony, on the scene's root object "CardOpeningParent". The pack's cards
	/// are already in the inventory; the ceremony shows them one after the other, each until the
	/// player taps or a few seconds pass. While it runs it holds the HUD's ceremony locks; at its
	/// end it releases them, drops the HUD's pending pack and reports OpenPackEnded.
	/// </summary>
	public class CardOpening : MonoBehaviour
	{
		private const float CARD_SECONDS = 2f;

		[SerializeField]
		private GameObject panel;

		[SerializeField]
		private Text packName;

		[SerializeField]
		private Text cardName;

		[SerializeField]
		private Text cardAmount;

		[SerializeField]
		private Image cardImage;

		[SerializeField]
		private Button nextButton;

		private CardPack currentPack;
		private int cardIndex;
		private float cardShownTime;

		private void Awake()
		{
			if (nextButton)
			{
				nextButton.onClick.AddListener(UI_NextCard);
			}
			if (panel)
			{
				panel.SetActive(false);
			}
		}

		public void StartOpenPackCeremony(CardPack pack)
		{
			if (pack == null || currentPack != null)
			{
				return;
			}
			currentPack = pack;
			cardIndex = -1;
			MainHUDView.triggerOpenPackCeremony = null;
			MainHUDView.triggerOpenPackCeremonyLock = true;
			MainHUDView.ceremonyLock = true;
			if (panel)
			{
				panel.SetActive(true);
			}
			if (packName)
			{
				packName.text = Localization.Instance.GetLocalizedString(pack.locId);
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			ShowNextCard();
			StartCoroutine(RunCeremony(pack));
		}

		/// <summary>
		/// The player's tap: the next card, or the end after the last one.
		/// </summary>
		public void UI_NextCard()
		{
			if (currentPack != null)
			{
				ShowNextCard();
			}
		}

		private IEnumerator RunCeremony(CardPack pack)
		{
			while (currentPack == pack)
			{
				if (Time.time - cardShownTime >= CARD_SECONDS)
				{
					ShowNextCard();
				}
				yield return null;
			}
		}

		private void ShowNextCard()
		{
			cardIndex++;
			if (currentPack.cards == null || cardIndex >= currentPack.cards.Count)
			{
				EndCeremony();
				return;
			}
			cardShownTime = Time.time;
			Card card = currentPack.cards[cardIndex];
			if (cardName)
			{
				cardName.text = card.entityData != null ? Localization.Instance.GetLocalizedString(card.entityData.locNameId) : string.Empty;
			}
			if (cardAmount)
			{
				cardAmount.text = "x" + card.amount;
			}
			if (cardImage && card.entityData != null)
			{
				cardImage.sprite = card.entityData.GetImage("Items/ItemImages/");
			}
		}

		private void EndCeremony()
		{
			currentPack = null;
			if (panel)
			{
				panel.SetActive(false);
			}
			MainHUDView.triggerOpenPackCeremony = null;
			MainHUDView.triggerOpenPackCeremonyLock = false;
			MainHUDView.ceremonyLock = false;
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			EventSystem.Dispatch(UIEvent.OpenPackEnded);
			EventSystem.Dispatch(TutorialEvent.Tutorial, "FinishOpenPack");
		}
	}
}
