using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The heatmaps, part of the park editor's HUD, opened by the finance button: the park's
	/// surroundings are dimmed and each attraction is tinted by how full it runs, green (empty) to
	/// red (full). Closing it gives the park back its colours and its HUD.
	/// </summary>
	public class HeatmapsView : BaseView
	{
		private static readonly Color VIEW_TINTING_COLOR = new Color(0.35f, 0.35f, 0.45f, 1f);

		[SerializeField] private Button closeButton;

		private readonly List<ParkEntity> tintedEntities = new List<ParkEntity>();
		private bool isOpen = false;

		public bool IsOpen
		{
			get { return isOpen; }
		}

		/// <summary>
		/// The colour the park around the attractions takes while the heatmaps show.
		/// </summary>
		public static Color GetViewTintingColor()
		{
			return VIEW_TINTING_COLOR;
		}

		void Awake()
		{
			closeButton.onClick.AddListener(UI_CloseButton);
			gameObject.SetActive(false);
		}

		public void Open()
		{
			if (isOpen)
			{
				return;
			}
			isOpen = true;
			gameObject.SetActive(true);
			EventSystem.Dispatch(GameStateEvent.HeatmapsState);
			TintAttractions();
		}

		private void TintAttractions()
		{
			tintedEntities.Clear();
			if (ParkManager.currentPark == null)
			{
				return;
			}
			List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
			for (int i = 0; i < parkEntities.Count; i++)
			{
				BasicBrick basicBrick = parkEntities[i].construction.GetBrick<BasicBrick>();
				int capacity;
				if (basicBrick == null || !parkEntities[i].MaxCapacity(parkEntities[i].Level, out capacity) || parkEntities[i].gameObject == null)
				{
					continue;
				}
				float load = Mathf.Clamp01(basicBrick.GetRideLoad());
				basicBrick.Tint(new Color(load, 1f - load, 0f, 1f));
				tintedEntities.Add(parkEntities[i]);
			}
		}

		public void Close()
		{
			if (!isOpen)
			{
				return;
			}
			isOpen = false;
			for (int i = 0; i < tintedEntities.Count; i++)
			{
				if (!tintedEntities[i].IsDisposed)
				{
					tintedEntities[i].construction.GetBrick<BasicBrick>().RemoveTint();
				}
			}
			tintedEntities.Clear();
			gameObject.SetActive(false);
			EventSystem.Dispatch(GameStateEvent.QuitHeatmapsState);
		}

		/// <summary>
		/// Back to the park, with its full HUD.
		/// </summary>
		public void UI_CloseButton()
		{
			if (!isOpen)
			{
				return;
			}
			Close();
			ViewManager.Instance.AddView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToFullView);
			EventSystem.Dispatch(GameStateEvent.NormalGameState);
		}
	}
}
