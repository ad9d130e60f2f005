using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views.TerraformingView
{
	/// <summary>
	/// The terraforming tools (TerraformEditorView): paint path, paint grass, paint a fence, erase
	/// fences, or move the camera without painting; the close button ends terraforming. Path is
	/// the tool when it opens.
	/// </summary>
	public class TerraformEditorView : BaseView
	{
		private const string CLOSE_BUTTON_TAG = "TerraformToolSelectionHUDView_CloseButton";
		private const string PATH_TOGGLE_TAG = "TerraformToolSelectionHUDView_PathImage";
		private const string GRASS_TOGGLE_TAG = "TerraformToolSelectionHUDView_GrassImage";

		[SerializeField] private Button closeButton;
		[SerializeField] private Toggle pathToggle;
		[SerializeField] private Toggle grassToggle;
		[SerializeField] private Toggle fenceToggle;
		[SerializeField] private Toggle eraseFenceToggle;
		[SerializeField] private Toggle cameraToggle;

		private int selectedFenceID = 0;
		private bool changingToggles = false;

		void Awake()
		{
			closeButton.gameObject.tag = CLOSE_BUTTON_TAG;
			pathToggle.gameObject.tag = PATH_TOGGLE_TAG;
			grassToggle.gameObject.tag = GRASS_TOGGLE_TAG;

			closeButton.onClick.AddListener(UI_CloseButton);
			pathToggle.onValueChanged.AddListener(delegate (bool isOn) { if (isOn) UI_PathTool(); });
			grassToggle.onValueChanged.AddListener(delegate (bool isOn) { if (isOn) UI_GrassTool(); });
			fenceToggle.onValueChanged.AddListener(delegate (bool isOn) { if (isOn) UI_FenceTool(); });
			eraseFenceToggle.onValueChanged.AddListener(delegate (bool isOn) { if (isOn) UI_EraseFenceTool(); });
			cameraToggle.onValueChanged.AddListener(delegate (bool isOn) { if (isOn) UI_CameraTool(); });
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_CloseButton;
			ViewManager.Instance.RemoveView(ViewID.BuildButtonHUDView, null, false);
			ViewManager.Instance.RemoveView(ViewID.MainHUDView, null, false);
			SelectOnly(pathToggle);
			base.TransitionIn(onInComplete);
		}

		/// <summary>
		/// One tool at a time: the other toggles go off without acting.
		/// </summary>
		private void SelectOnly(Toggle selected)
		{
			if (changingToggles)
			{
				return;
			}
			changingToggles = true;
			Toggle[] toggles = new Toggle[] { pathToggle, grassToggle, fenceToggle, eraseFenceToggle, cameraToggle };
			for (int i = 0; i < toggles.Length; i++)
			{
				toggles[i].isOn = toggles[i] == selected;
			}
			changingToggles = false;
		}

		public void UI_PathTool()
		{
			if (changingToggles)
			{
				return;
			}
			SelectOnly(pathToggle);
			EventSystem.Dispatch(TerraformEditorEvent.PaintPathToggleOn);
		}

		public void UI_GrassTool()
		{
			if (changingToggles)
			{
				return;
			}
			SelectOnly(grassToggle);
			EventSystem.Dispatch(TerraformEditorEvent.PaintGrassToggleOn);
		}

		/// <summary>
		/// Paints the chosen fence, if the player has it: the first fence is everybody's, the
		/// others once unlocked.
		/// </summary>
		public void UI_FenceTool()
		{
			if (changingToggles)
			{
				return;
			}
			SelectOnly(fenceToggle);
			EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, selectedFenceID);
		}

		public void UI_SelectFence(int fenceID)
		{
			if (fenceID < 0 || fenceID >= FenceResourceManager.FENCE_TYPE_COUNT)
			{
				return;
			}
			if (fenceID != 0 && !Account.Instance.IsFenceUnlocked(fenceID.ToString()))
			{
				return;
			}
			selectedFenceID = fenceID;
			if (fenceToggle.isOn)
			{
				EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, selectedFenceID);
			}
		}

		public void UI_EraseFenceTool()
		{
			if (changingToggles)
			{
				return;
			}
			SelectOnly(eraseFenceToggle);
			EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, null);
		}

		public void UI_CameraTool()
		{
			if (changingToggles)
			{
				return;
			}
			SelectOnly(cameraToggle);
			EventSystem.Dispatch(TerraformEditorEvent.CameraToggleOn);
		}

		/// <summary>
		/// Ends terraforming: the editor saves the ground and brings the park's HUD back.
		/// </summary>
		public void UI_CloseButton()
		{
			if (!closeButton.interactable)
			{
				return;
			}
			ViewManager.Instance.RemoveView(viewID, null, false);
			EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);
		}
	}
}
