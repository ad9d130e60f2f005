/*
 * Shows live figures either for one park entity or for the park entrance, as chosen by the command
 * passed to UpdateView. INITIALIZE and SHOW_PARK_ENTRANCE each pick one and clear the other.
 * Refresh fills every text and picks which buttons show. It runs on each of those commands, after
 * a collect or a price change, and from Update about once a second. The move and edit buttons
 * close the panel before they dispatch their park-editor event. Closing clears both the entity and
 * the entrance flag.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The panel about the selected entity (its name, level, visitors, earnings, satisfaction and
	/// store, with buttons to move it or collect its coins, and a coaster's to edit it), or about
	/// the park entrance (visitors in the park, hourly revenue, its store and its ticket price,
	/// which the player sets).
	/// </summary>
	public class InfoPanelView : BaseView
	{
		public const int INFO_PANEL_VIEW_ID = ViewRegistry.INFO_PANEL;

		public enum INFO_PANEL_VIEW_COMMAND
		{
			INITIALIZE,
			REFRESH_VIEW,
			CLOSE_VIEW,
			SHOW_PARK_ENTRANCE
		}

		public struct InfoPanelViewCommandStruct
		{
			public INFO_PANEL_VIEW_COMMAND command;
			public ParkEntity parkEntity;
		}

		/// <summary>
		/// Seconds between the refreshes that Update triggers.
		/// </summary>
		private const float REFRESH_INTERVAL = 1f;

		[SerializeField] private Text titleText;
		[SerializeField] private Text levelText;
		[SerializeField] private Text visitorsText;
		[SerializeField] private Text cashFlowText;
		[SerializeField] private Text satisfactionText;
		[SerializeField] private Text storageText;
		[SerializeField] private Text priceText;
		[SerializeField] private Button moveButton;
		[SerializeField] private Button editButton;
		[SerializeField] private Button collectButton;
		[SerializeField] private Button closeButton;
		[SerializeField] private Button priceUpButton;
		[SerializeField] private Button priceDownButton;

		private ParkEntity parkEntity;
		private bool showingParkEntrance = false;
		/// <summary>
		/// Starting at 0 makes the first Update refresh at once; after that, Refresh resets it to
		/// REFRESH_INTERVAL.
		/// </summary>
		private float refreshCountdown = 0f;

		void Awake()
		{
			moveButton.onClick.AddListener(UI_MoveButton);
			editButton.onClick.AddListener(UI_EditButton);
			collectButton.onClick.AddListener(UI_CollectButton);
			closeButton.onClick.AddListener(UI_CloseButton);
			priceUpButton.onClick.AddListener(UI_IncreasePriceButton);
			priceDownButton.onClick.AddListener(UI_DecreasePriceButton);
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_CloseButton;
			base.TransitionIn(onInComplete);
		}

		public override void UpdateView(object data)
		{
			// Data of any other type is ignored, leaving the panel as it was.
			if (!(data is InfoPanelViewCommandStruct))
			{
				return;
			}
			InfoPanelViewCommandStruct command = (InfoPanelViewCommandStruct)data;
			switch (command.command)
			{
				case INFO_PANEL_VIEW_COMMAND.INITIALIZE:
					parkEntity = command.parkEntity;
					showingParkEntrance = false;
					Refresh();
					break;
				case INFO_PANEL_VIEW_COMMAND.SHOW_PARK_ENTRANCE:
					parkEntity = null;
					showingParkEntrance = true;
					Refresh();
					break;
				case INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW:
					Refresh();
					break;
				case INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW:
					UI_CloseButton();
					break;
			}
		}

		void Update()
		{
			// With REFRESH_INTERVAL at 1 and frames of about 0.016 s, this refreshes roughly every
			// 63 frames. Update keeps running with nothing selected; Refresh then returns early.
			refreshCountdown -= Time.deltaTime;
			if (refreshCountdown <= 0f)
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			refreshCountdown = REFRESH_INTERVAL;
			Localization localization = Localization.Instance;
			if (showingParkEntrance)
			{
				// With no current park or no entrance, the texts keep whatever they last showed.
				ParkEntrance parkEntrance = ParkManager.currentPark != null ? ParkManager.currentPark.GetParkEntrance() : null;
				if (parkEntrance == null)
				{
					return;
				}
				titleText.text = parkEntrance.GetName();
				levelText.text = string.Empty;
				// Shows current load against capacity, e.g. "120 / 300".
				visitorsText.text = parkEntrance.GetCurrentLoad() + " / " + parkEntrance.GetMaxCapacity();
				cashFlowText.text = localization.StringFormatGameCurrency(parkEntrance.GetHourlyRevenue());
				satisfactionText.text = localization.StringFormatPercentage(AI.SimulationManager.Instance.GetPeepsSatisfactionOnEnterPark());
				// Stored cash is floored before formatting, so 12.7 shows as 12.
				storageText.text = localization.StringFormatGameCurrency(Mathf.FloorToInt(parkEntrance.Cash)) + " / " + localization.StringFormatGameCurrency(parkEntrance.GetStorageAmount());
				priceText.text = localization.StringFormatGameCurrency(parkEntrance.CurrentPrice);
				// For the entrance: no move or edit, collect only while it is filled, and the
				// price buttons are on.
				SetButtons(false, false, parkEntrance.IsFilledToCollect(), true);
				return;
			}

			// A cleared or disposed entity leaves the texts as they were.
			if (parkEntity == null || parkEntity.IsDisposed)
			{
				return;
			}
			// A custom entity name wins; a null or empty one falls back to the localized name from
			// the entity's data.
			titleText.text = string.IsNullOrEmpty(parkEntity.entityName) ? localization.GetLocalizedString(parkEntity.parkEntityData.locNameId) : parkEntity.entityName;
			levelText.text = parkEntity.Level.ToString();

			BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
			int capacity;
			// Gives the capacity for the entity's current level, shown after the visitors now
			// inside.
			parkEntity.MaxCapacity(parkEntity.Level, out capacity);
			visitorsText.text = basicBrick.PeepsInEntity + " / " + capacity;
			cashFlowText.text = localization.StringFormatGameCurrency(basicBrick.GetCashFlowWithModifiers());
			satisfactionText.text = localization.StringFormatPercentage(basicBrick.AvgSatisfaction);

			CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
			storageText.text = collectableBrick != null
				? localization.StringFormatGameCurrency(Mathf.FloorToInt(collectableBrick.Cash)) + " / " + localization.StringFormatGameCurrency(collectableBrick.GetStorageAmount())
				: string.Empty;
			priceText.text = string.Empty;
			// Move always shows and edit only for a coaster (an entity with a CoasterBrick).
			// Collect shows only when the entity has a CollectableBrick whose IsFilledToCollect is
			// above zero; the entrance's version is a bool instead.
			SetButtons(true, parkEntity.construction.GetBrick<CoasterBrick>() != null, collectableBrick != null && collectableBrick.IsFilledToCollect() > 0, false);
		}

		private void SetButtons(bool canMove, bool canEdit, bool canCollect, bool canSetPrice)
		{
			moveButton.gameObject.SetActive(canMove);
			editButton.gameObject.SetActive(canEdit);
			collectButton.gameObject.SetActive(canCollect);
			priceUpButton.gameObject.SetActive(canSetPrice);
			priceDownButton.gameObject.SetActive(canSetPrice);
		}

		/// <summary>
		/// Picks the entity up to move it.
		/// </summary>
		public void UI_MoveButton()
		{
			if (parkEntity == null || parkEntity.IsDisposed)
			{
				return;
			}
			// Kept in a local because UI_CloseButton clears parkEntity, and the dispatch still
			// needs the entity.
			ParkEntity entityToMove = parkEntity;
			UI_CloseButton();
			EventSystem.Dispatch(ParkEditorEvent.BeginConstructionOnParkEntity, entityToMove);
		}

		/// <summary>
		/// Opens the coaster builder on the coaster, the park editor's selected entity.
		/// </summary>
		public void UI_EditButton()
		{
			if (parkEntity == null || parkEntity.IsDisposed)
			{
				return;
			}
			// The panel is removed before the builder event is dispatched.
			UI_CloseButton();
			EventSystem.Dispatch(ParkEditorEvent.CoasterBuilderEnter);
		}

		public void UI_CollectButton()
		{
			if (showingParkEntrance)
			{
				// The entrance collects only while it is filled. An entity collects whenever it
				// has a CollectableBrick.
				ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
				if (parkEntrance.IsFilledToCollect())
				{
					parkEntrance.CollectCash();
				}
			}
			else if (parkEntity != null && !parkEntity.IsDisposed)
			{
				CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
				if (collectableBrick != null)
				{
					collectableBrick.CollectCash();
				}
			}
			// Refreshing here updates the storage text and the collect button at once, instead of
			// up to a second later.
			Refresh();
		}

		public void UI_IncreasePriceButton()
		{
			ChangeEntrancePrice(1);
		}

		public void UI_DecreasePriceButton()
		{
			ChangeEntrancePrice(-1);
		}

		/// <summary>
		/// The ticket price changes by a coin (never below 0); the park is saved and worked out
		/// again.
		/// </summary>
		private void ChangeEntrancePrice(int change)
		{
			if (!showingParkEntrance || ParkManager.currentPark == null)
			{
				return;
			}
			ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
			// Clamped at 0: a price of 0 lowered by 1 gives Mathf.Max(0, -1) = 0.
			parkEntrance.CurrentPrice = Mathf.Max(0, parkEntrance.CurrentPrice + change);
			EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
			Refresh();
		}

		public void UI_CloseButton()
		{
			parkEntity = null;
			showingParkEntrance = false;
			ViewManager.Instance.RemoveView(viewID, null, false);
		}
	}
}
