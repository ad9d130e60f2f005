using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameForge;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.Analytic;
using System.Collections.Generic;
using System;

public class SettingsView : BaseView {
	[SerializeField]
	private GameObject soundToggleOn;
	[SerializeField]
	private GameObject soundToggleOff;
	[SerializeField]
	private GameObject musicToggleOn;
	[SerializeField]
	private GameObject musicToggleOff;
	[SerializeField]
	private Toggle soundToggle;
	[SerializeField]
	private Toggle musicToggle;
	[SerializeField]
	private GameObject seasonFXToggleOn;
	[SerializeField]
	private GameObject seasonFXToggleOff;
	[SerializeField]
	private Toggle seasonFXToggle;
	[SerializeField]
	private GameObject creditsScreen;
	[SerializeField]
	private RectTransform creditsRect;
	[SerializeField]
	private Button facebookButton;
	[SerializeField]
	private Sprite facebookLoginSprite;
	[SerializeField]
	private Sprite facebookLogoutSprite;
	[SerializeField]
	private Sprite facebookDisabledSprite;
	[SerializeField]
	private Image facebookButtonImage;
	[SerializeField]
	private Text facebookButtonText;
	[SerializeField]
	private Text languageName;
	[SerializeField]
	private RectTransform viewRect;
	[SerializeField]
	private Text playfabID;
	[SerializeField]
	private Text buildNumber;
	[SerializeField]
	private GameObject iosGamingNetwork;
	[SerializeField]
	private GameObject androidGamingNetwork;
	[SerializeField]
	private GameObject[] developmentControls;
	[SerializeField]
	private Text visualSettingsText;
	[SerializeField]
	private float scrollingTime = 60f;
	private float scrollDistance;

	private const string ConfidentialityLink = "https://www.publisher.example/privacy-policy";
	private const string TermsOfServicesLink = "https://www.publisher.example/terms-of-service";
	private const string HelpshiftBaseLink = "https://support.publisher.example/a/rctm/";
	private const string HelpshiftPlatformParameterMarker = "p=";
	private const string HelpshiftPlatformiOSValue = "ios";
	private const string HelpshiftPlatformAndroidValue = "android";
	private const string LinkParameterMarker = "?";

	private readonly string VISUAL_SETTINGS_NORMAL_STRING_ID = "view__settings__quality_normal";
	private readonly string VISUAL_SETTINGS_LOW_STRING_ID = "view__settings__quality_low"; 

	public void Start() {

		SetVisualSettingsText ();
		OnFacebookAuthenticated(SocialPlatformsManager.Instance.IsFacebookConnected());
	}

	private void OnFacebookAuthenticated(bool success) {
		CoroutineRunner.RunCoroutine(ManageFacebookButton (success));
	}

	private IEnumerator ManageFacebookButton(bool success) {
		while(!SocialPlatformsManager.Instance.CanManageFacebookConnection) {
			yield return null;
		}

		if(facebookButtonText == null) {
			yield break;
		}

		var loc = Localization.Instance;
		facebookButtonText.text = !success ? loc.GetLocalizedString("generic__signin") : loc.GetLocalizedString("generic__signout");
		
		facebookButtonImage.sprite = !success ? facebookLoginSprite : facebookLogoutSprite;
		
		facebookButton.interactable = true;
	}

	private void UpdatePlayerId(string oldValue = null, string newValue = null) {
		if(newValue == null) {
			playfabID.text = SocialPlatformsManager.Instance.IsPlayfabConnected() ? SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId : "N/A";
		} else {
			playfabID.text = newValue;
		}
	}
	
	public void UI_ToggleFacebookStatus() {
		SocialPlatformsManager.Instance.ToggleFacebookConnectionStatus();
	}

	private void OnFacebookUnlinkedSuccess(bool started) {
		facebookButton.interactable = !started;
		if(started) {
			facebookButtonImage.sprite = facebookDisabledSprite;
		}
	}

	public void UI_BackToDebugMenu() {
		ParkManager.ExitPark();
	}

	public void UI_CloseView() {
		ViewManager.Instance.RemoveView (Constants.ViewIDs.SETTINGS_VIEW);
	}

	public override void TransitionIn(ViewTransitionComplete onInComplete) {
		ViewManager.Instance.GetStayAliveView<MainHUDView>((int)Constants.ViewIDs.MAIN_HUD_VIEW).ViewLostFocus();
		OnBackButtonPressed = UI_CloseView;


		iosGamingNetwork.SetActive(false);
		androidGamingNetwork.SetActive(false);
	
		//Initialize
		Initialize ();

		SocialEventManager.OnFacebookAuthenticated += OnFacebookAuthenticated;
        SocialEventManager.OnFacebookStatusChangeInitiated += OnFacebookUnlinkedSuccess;

		//Deactivate "End game" UI if needed
		if (ViewManager.Instance.IsActiveView (Constants.ViewIDs.END_GAME_VIEW)) {
			ViewManager.Instance.RemoveView(Constants.ViewIDs.END_GAME_VIEW);
		}

		//Deactivate development controls
		if (developmentControls != null) {
			for (int i = 0; i < developmentControls.Length; i++) {
				developmentControls[i].SetActive(false);
			}
		}
		
		Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX (Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.MenuOpen);
		SocialPlatformsManager.Instance.PlayerBasicInfo.OnPlayfabIdChanged += UpdatePlayerId;

		base.TransitionIn(onInComplete);
	}

	public override void TransitionOut (ViewTransitionComplete onOutComplete)
	{
		ViewManager.Instance.GetStayAliveView<MainHUDView>((int)Constants.ViewIDs.MAIN_HUD_VIEW).ViewGainedFocus();
        Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.MenuClose);
        SocialEventManager.OnFacebookAuthenticated -= OnFacebookAuthenticated;
		SocialPlatformsManager.Instance.PlayerBasicInfo.OnPlayfabIdChanged -= UpdatePlayerId;
        SocialEventManager.OnFacebookStatusChangeInitiated -= OnFacebookUnlinkedSuccess;
        MemoryCleaner.CleanMemory ();
		base.TransitionOut (onOutComplete);
	}

	public void UI_ToggleSfx(bool isOn) {
		SoundManager.Instance.IsSfxMuted = !isOn;
		soundToggleOff.SetActive(!isOn);
		soundToggleOn.SetActive(isOn);

	}

	public void UI_ToggleMusic(bool isOn) {
		SoundManager.Instance.IsMusicMuted = !isOn;
		musicToggleOff.SetActive(!isOn);
		musicToggleOn.SetActive(isOn);
	}
	
	public void UI_ToggleSeasonFX(bool isOn) {
		SeasonalManager.Instance.IsSeasonalFXDisabled = !isOn;
		seasonFXToggleOff.SetActive(!isOn);
		seasonFXToggleOn.SetActive(isOn);

		string eventName = AnalyticsConstants.ToggleSeasonEventName;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("seasonChoice", !isOn ? "SeasonOff" : "SeasonOn");
		
		Evrivik.RCTM.Analytic.AnalyticsWrapper.SendEvent(eventName, dictionary);
	}
	
	public void UI_Confidentiality () {
		Application.OpenURL(ConfidentialityLink);
	}
	
	public void UI_TermsOfService () {
		Application.OpenURL(TermsOfServicesLink);
	}
	
	public void UI_Help() {

		string eventName = AnalyticsConstants.CheckHelpEventName;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("checkHelpPlayerLevel", Evrivik.RCTM.Player.Account.Instance.PlayerLevel);
		Evrivik.RCTM.Analytic.AnalyticsWrapper.SendEvent(eventName, dictionary);

		try {
			HelpshiftHelper.Instance.OpenFAQ();
		} catch (Exception) {

			string platformSegment = string.Empty; 
			#if UNITY_EDITOR
			platformSegment = HelpshiftPlatformParameterMarker + HelpshiftPlatformiOSValue;
			#elif UNITY_IOS
				platformSegment = HelpshiftPlatformParameterMarker + HelpshiftPlatformiOSValue;
			#elif UNITY_ANDROID
				platformSegment = HelpshiftPlatformParameterMarker + HelpshiftPlatformAndroidValue;
			#endif
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
	        sb.Append(HelpshiftBaseLink);

			// Add support parameters
	        if (platformSegment.Length > 0) {
		        sb.Append(LinkParameterMarker + platformSegment);
			}
			Application.OpenURL(sb.ToString());	
		}
	}
	
	public void UI_ShowCredits() {

		OnBackButtonPressed = UI_HideCredits;
		
		creditsRect.anchoredPosition = Vector2.zero;
		creditsScreen.SetActive(true);
		scrollDistance = creditsRect.rect.height + 2 * viewRect.rect.height;

		Evrivik.RCTM.Analytic.AnalyticsWrapper.SendEvent(AnalyticsConstants.CheckCreditsEventName);
	}
	
	public void UI_HideCredits() {

		creditsScreen.SetActive(false);

		OnBackButtonPressed = UI_CloseView;

	}
	
	public void UI_ChangeLanguage() {
		ViewManager.Instance.RemoveView(Constants.ViewIDs.SETTINGS_VIEW);
		ViewManager.Instance.AddView(Constants.ViewIDs.LANGUAGE_VIEW);
	}
	
	private void Initialize() {
		
		androidGamingNetwork.SetActive(true);
		
		//sound toggle visual
		soundToggleOff.SetActive(SoundManager.Instance.IsSfxMuted);
		soundToggleOn.SetActive(!SoundManager.Instance.IsSfxMuted);
		
		//music toggle visual
		musicToggleOff.SetActive(SoundManager.Instance.IsMusicMuted);
		musicToggleOn.SetActive(!SoundManager.Instance.IsMusicMuted);
		
		soundToggle.isOn = !SoundManager.Instance.IsSfxMuted;
		musicToggle.isOn = !SoundManager.Instance.IsMusicMuted;
		
		//seasonFX toggle visual
		seasonFXToggleOff.SetActive(SeasonalManager.Instance.IsSeasonalFXDisabled);
		seasonFXToggleOn.SetActive(!SeasonalManager.Instance.IsSeasonalFXDisabled);
		
		seasonFXToggle.isOn = !SeasonalManager.Instance.IsSeasonalFXDisabled;
		
		//Build version
		buildNumber.text = Application.version;

		UpdatePlayerId();

		//Current language
		var loc = Localization.Instance;
		switch(loc.CurrentLanguage) {
			case Localization.Language.French:
				languageName.text = loc.GetLocalizedString("generic__french");
				break;
			case Localization.Language.Italian:
				languageName.text = loc.GetLocalizedString("generic__italian");
				break;
			case Localization.Language.German:
				languageName.text = loc.GetLocalizedString("generic__german");
				break;
			case Localization.Language.Spanish:
				languageName.text = loc.GetLocalizedString("generic__spanish");
				break;
			case Localization.Language.PortugueseBR:
				languageName.text = loc.GetLocalizedString("generic__portuguese");
				break;
			case Localization.Language.Dutch:
				languageName.text = loc.GetLocalizedString("generic__dutch");
				break;
			case Localization.Language.Russian:
				languageName.text = loc.GetLocalizedString("generic__russian");
				break;
			default:
				languageName.text = loc.GetLocalizedString("generic__english");
				break;
		}
	}

	private void Update() {

		//scroll credits
		if(creditsScreen.activeSelf) {
			if(scrollingTime == 0) {
				scrollingTime = 1;
			}
			creditsRect.Translate(Vector2.up * (scrollDistance / scrollingTime) * Time.deltaTime);
			
			if(creditsRect.anchoredPosition.y > scrollDistance) {
				UI_HideCredits();
			}
		}
	}

	private void SetVisualSettingsText() {
		if(GraphicsSettings.currentQualitySetting == GraphicsSettings.QualitySetting.Low) {
			visualSettingsText.text = Localization.Instance.GetLocalizedString(VISUAL_SETTINGS_LOW_STRING_ID);
		} else {
			visualSettingsText.text = Localization.Instance.GetLocalizedString(VISUAL_SETTINGS_NORMAL_STRING_ID);	
		}
	}
}
