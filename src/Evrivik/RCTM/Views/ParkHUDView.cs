using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The park's build button HUD (BuildButtonHUDView): its button opens the build menu.
	/// </summary>
	public class ParkHUDView : BaseView
	{
		public const int PARK_HUD_VIEW_ID = ViewRegistry.BUILD_BUTTON_HUD;

		[SerializeField] private Button buildButton;

		void Awake()
		{
			buildButton.onClick.AddListener(UI_BuildButton);
		}

		/// <summary>
		/// Opens the build menu, as the main HUD's build button does.
		/// </summary>
		public void UI_BuildButton()
		{
			EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
			EventSystem.Dispatch(UIEvent.BuildButtonPressed);
		}
	}
}
