/*
 * Switches between an idle state and an editing state, held in isEditing. The create and edit
 * commands from UpdateView enter editing: this closes the heatmaps and removes the build-button
 * and main HUD views. Confirm, cancel and sell leave editing and then dispatch their park-editor
 * event; a NormalGameState or CoasterBuildingState event also leaves it. Game-state and UI events
 * arrive only between TransitionIn and TransitionOut, and the finance button opens the heatmaps
 * only while idle. The back button acts as cancel.
 */
using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The HUD of the park editor (ParkEditorHUDView), open while the park is played. While an
	/// entity is placed or moved it shows confirm (usable only while the placement is valid),
	/// rotate, cancel, and sell for an entity already in the park; otherwise it shows nothing. The
	/// finance button opens its heatmaps.
	/// </summary>
	public class ParkEditorView : BaseView, IEventObserver
	{
		public enum ParkEditorViewCommand
		{
			CreatingNewParkEntity,
			CreatingNewCoaster,
			EditingExistingParkEntity,
			EditingExistingCoaster,
			UpdatePlacementValidity
		}

		public struct ParkEditorViewCommandObject
		{
			public ParkEditorViewCommand type;
			public bool placementValidity;
			public ParkEntity parkEntity;
		}

		/// <summary>
		/// Awake assigns these tags to the buttons' GameObjects. Unity throws if a tag isn't
		/// defined in the project's tag list.
		/// </summary>
		private const string CONFIRM_BUTTON_TAG = "ParkEditorHUDView_ConfirmButton";
		private const string ROTATE_BUTTON_TAG = "ParkEditorHUDView_RotateButton";
		private const string CANCEL_BUTTON_TAG = "ParkEditorHUDView_CancelButton";
		private const string SELL_BUTTON_TAG = "ParkEditorHUDView_SellButton";

		[SerializeField] private Button confirmButton;
		[SerializeField] private Button rotateButton;
		[SerializeField] private Button cancelButton;
		[SerializeField] private Button sellButton;
		[SerializeField] private HeatmapsView heatmapsView;

		/// <summary>
		/// Used both to register in TransitionIn and to unregister in TransitionOut, so both cover
		/// the same event types.
		/// </summary>
		private readonly Type[] eventTypes = new Type[]
		{
			typeof(GameStateEvent),
			typeof(UIEvent)
		};

		private bool isEditing = false;

		void Awake()
		{
			confirmButton.gameObject.tag = CONFIRM_BUTTON_TAG;
			rotateButton.gameObject.tag = ROTATE_BUTTON_TAG;
			cancelButton.gameObject.tag = CANCEL_BUTTON_TAG;
			sellButton.gameObject.tag = SELL_BUTTON_TAG;

			confirmButton.onClick.AddListener(UI_ConfirmButton);
			rotateButton.onClick.AddListener(UI_RotateButton);
			cancelButton.onClick.AddListener(UI_CancelButton);
			sellButton.onClick.AddListener(UI_SellButton);
			// Hiding the buttons at the start means the idle view shows nothing.
			ShowEditingButtons(false);
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			EventSystem.Register(this, eventTypes);
			OnBackButtonPressed = UI_CancelButton;
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			EventSystem.Unregister(this, eventTypes);
			// Closing the heatmaps on the way out stops their tints from outliving the view; Close
			// does nothing if they aren't open.
			heatmapsView.Close();
			base.TransitionOut(onOutComplete);
		}

		public override void UpdateView(object data)
		{
			if (!(data is ParkEditorViewCommandObject))
			{
				return;
			}

			ParkEditorViewCommandObject command = (ParkEditorViewCommandObject)data;
			switch (command.type)
			{
				case ParkEditorViewCommand.CreatingNewParkEntity:
				case ParkEditorViewCommand.CreatingNewCoaster:
					StartEditing(false);
					break;
				case ParkEditorViewCommand.EditingExistingParkEntity:
				case ParkEditorViewCommand.EditingExistingCoaster:
					StartEditing(true);
					break;
			}
			// Applied for every command, including UpdatePlacementValidity, which changes nothing
			// else. A command built without setting it carries false and disables confirm.
			confirmButton.interactable = command.placementValidity;
		}

		/// <summary>
		/// The park's HUD makes way for the editing buttons; selling is offered only for an entity
		/// already in the park.
		/// </summary>
		private void StartEditing(bool existingEntity)
		{
			isEditing = true;
			heatmapsView.Close();
			ShowEditingButtons(true);
			// This must come after ShowEditingButtons(true), which turns sell on; in the other
			// order sell would always show.
			sellButton.gameObject.SetActive(existingEntity);
			ViewManager.Instance.RemoveView(ViewID.BuildButtonHUDView, null, false);
			ViewManager.Instance.RemoveView(ViewID.MainHUDView, null, false);
		}

		private void ShowEditingButtons(bool show)
		{
			confirmButton.gameObject.SetActive(show);
			rotateButton.gameObject.SetActive(show);
			cancelButton.gameObject.SetActive(show);
			sellButton.gameObject.SetActive(show);
		}

		public void HandleEvent(IComparable gameEvent, object data)
		{
			if (gameEvent is UIEvent)
			{
				// The boxed enum is unboxed as int and then cast. This holds only while the enum's
				// underlying type is int.
				if ((UIEvent)(int)gameEvent == UIEvent.FinanceButtonPressed && !isEditing)
				{
					heatmapsView.Open();
				}
				return;
			}
			// Any event that isn't a UIEvent is taken as a GameStateEvent, since only these two
			// types are registered.
			GameStateEvent gameStateEvent = (GameStateEvent)(int)gameEvent;
			if (gameStateEvent == GameStateEvent.NormalGameState || gameStateEvent == GameStateEvent.CoasterBuildingState)
			{
				EndEditing();
			}
		}

		public void UI_ConfirmButton()
		{
			// The interactable check stops a direct call from confirming while the placement is
			// invalid.
			if (!isEditing || !confirmButton.interactable)
			{
				return;
			}
			// The buttons are hidden and isEditing is false before the event goes out.
			EndEditing();
			EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
		}

		public void UI_RotateButton()
		{
			if (isEditing)
			{
				EventSystem.Dispatch(ParkEditorEvent.RotateButtonPressed);
			}
		}

		public void UI_CancelButton()
		{
			if (!isEditing)
			{
				// While idle, back only closes open heatmaps; their close button also brings back
				// the full main HUD.
				if (heatmapsView.IsOpen)
				{
					heatmapsView.UI_CloseButton();
				}
				return;
			}
			EndEditing();
			EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
		}

		public void UI_SellButton()
		{
			if (!isEditing)
			{
				return;
			}
			EndEditing();
			EventSystem.Dispatch(ParkEditorEvent.DeleteButtonPressed);
		}

		/// <summary>
		/// Back to showing nothing until the next entity is edited.
		/// </summary>
		private void EndEditing()
		{
			isEditing = false;
			ShowEditingButtons(false);
		}
	}
}
