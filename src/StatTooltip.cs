/*
 * Shows or hides a tooltip bubble holding a localized stat name and description. Each press is
 * handled one frame later through CoroutineRunner. A pending press blocks more presses until it
 * runs. While the bubble is visible, the handler also listens to global touch-ended events, so the
 * next touch anywhere toggles it closed. SetString fills both texts from localization keys.
 */
using System.Collections.Generic;

using Evrivik.RCTM;
using Evrivik.RCTM.L10N;

using System;
using System.Collections;

using Copper.Utils;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

using Random = UnityEngine.Random;

public class StatTooltip : MonoBehaviour {
	
	[SerializeField] private GameObject bubble;
	[SerializeField] private Text tooltipName;
	[SerializeField] private Text tooltipDescription;

	private IEnumerator refreshCoroutine;

	private void Awake() {
		// The bubble starts hidden, so Refresh's first toggle shows it.
		bubble.SetActive(false);
	}

	private void RegisterInputEvents() {
		InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
	}

	private void UnregisterInputEvents() {
		InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
	}
	
	private void OnSingleTouchEndedHandler() {
		UI_StatTooltipPressed();
	}

	public void UI_StatTooltipPressed() {
		// Presses that arrive while a refresh is pending are dropped, so one tap that raises
		// several events toggles only once.
		if (refreshCoroutine == null) {
			refreshCoroutine = DelayRefresh();
			CoroutineRunner.RunCoroutine(refreshCoroutine);
		}
	}

	private IEnumerator DelayRefresh() {
		yield return null;	// Wait a frame before refreshing
		Refresh();
		// Cleared after the toggle so the next press can schedule a new one.
		refreshCoroutine = null;
	}

	private void Refresh() {
		if (!bubble.activeSelf) {
			bubble.SetActive(true);
			// Touch handlers are added only when the bubble opens and removed before it closes, so
			// they stay registered exactly while it is visible.
			RegisterInputEvents();
		}
		else {
			UnregisterInputEvents();
			bubble.SetActive(false);	
		} 
	}

	public void SetString(string title, string description) {
		tooltipName.text = Localization.Instance.GetLocalizedString(title);
		tooltipDescription.text = Localization.Instance.GetLocalizedString(description);
	}
}
