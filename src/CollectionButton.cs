/*
 * Positions small marker buttons (equal, plus or open/close) beside park entity buttons in a
 * shared layout. Refresh records which marker this is and shows it only while its entity is
 * active. An equal or plus marker leaves the layout and sits on its entity. The open/close marker
 * changes width, takes every marked entity in or out of the layout, and reorders or stacks those
 * entities through RefreshCards. SetOpenClose sends one open state to every active button in the
 * scene and refreshes each, so all markers agree.
 */
using Evrivik.RCTM;
using Evrivik.RCTM.L10N;

using System;

using Copper.Utils;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

using Random = UnityEngine.Random;

public class CollectionButton : MonoBehaviour {
	
	[SerializeField] private Image equalImage;
	[SerializeField] private Image plusImage;
	[SerializeField] private Image openImage;
	[SerializeField] private Image closeImage;
	
	[NonSerialized] public ParkEntityDataButton entity;
	
	[NonSerialized] public bool isEqual;
	[NonSerialized] public bool isPlus;
	[NonSerialized] public bool isOpenClose;
	[NonSerialized] public bool isOpen = true;
	
	public void Refresh(bool _isEqual = false, bool _isPlus = false, bool _isOpenClose = false, bool recurse = false) {
		
		// Flags are overwritten only when a true mode is passed. Calls with all false, as from
		// SetOpenClose and RefreshCards, keep the stored mode and just redraw it.
		if (_isEqual || _isPlus || _isOpenClose) {
			isEqual = _isEqual;
			isPlus = _isPlus;
			isOpenClose = _isOpenClose;
		}
		if ((isEqual) || (isPlus) || (isOpenClose)) {
			// Requires entity to be assigned. A marker whose entity is hidden hides itself too.
			if (entity.gameObject.activeSelf) {
				gameObject.SetActive(true);
				if (equalImage) equalImage.enabled = ((isOpen) && (isEqual));
				if (plusImage) plusImage.enabled = ((isOpen) && (isPlus));
				if (openImage) openImage.gameObject.SetActive(((!isOpen) && (isOpenClose)));
				if (closeImage) closeImage.gameObject.SetActive((isOpen) && (isOpenClose));
				if (isOpenClose) {
					GetComponent<LayoutElement>().ignoreLayout = false;
					// The open/close button is 100 wide while open and 300 while closed.
					GetComponent<LayoutElement>().minWidth = (isOpen) ? 100 : 300;
					var collectionButtons = FindObjectsOfType<CollectionButton>();
					if (collectionButtons != null) {
						foreach (var collectionButton in collectionButtons) {
							if (collectionButton.gameObject.activeSelf)
								collectionButton.entity.GetComponent<LayoutElement>().ignoreLayout = !isOpen;
						}
						// RefreshCards ends by calling Refresh with recurse true, which stops the
						// two methods from calling each other without end.
						if (!recurse) RefreshCards(collectionButtons);
					}
					// This mode shows only the open/close images, so the equal and plus images are
					// removed.
					if (equalImage && plusImage) {
						Destroy(equalImage.gameObject);
						Destroy(plusImage.gameObject);
					}
				}
				else {
					GetComponent<LayoutElement>().ignoreLayout = true;
					RefreshPosition();
					if (openImage && closeImage) {
						Destroy(openImage.gameObject);
						Destroy(closeImage.gameObject);
					}
				}
			}
			else
				gameObject.SetActive(false);
		}
		else
			gameObject.SetActive(false);
	}
	
	private void RefreshPosition() {
		// The layout is rebuilt first so the entity's position is current before it is copied.
		LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
		transform.GetComponent<RectTransform>().position = entity.GetComponent<RectTransform>().position;
	}
	
	/// <summary>
	/// Reorders the parent's children around the open/close state and, when closed, fans the marked
	/// entities out beside this button.
	/// </summary>
	private void RefreshCards(CollectionButton[] collectionButtons) {
		LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
		if (collectionButtons != null) {
			ParkEntityDataButton entityDataCoaster = null;
			var parkEntityDataButtons = transform.parent.GetComponentsInChildren<ParkEntityDataButton>();
			if (parkEntityDataButtons != null) {
				// If several active coaster entities exist, the last one found is used.
				foreach (var parkEntityDataButton in parkEntityDataButtons)
					if ((parkEntityDataButton.gameObject.activeSelf) && (parkEntityDataButton.entity is BYOCoasterData))
						entityDataCoaster = parkEntityDataButton;
			}
			// When closed, the coaster moves to the front first. The stacked entities moved in
			// front of it below then leave it after them.
			if (entityDataCoaster && (!isOpen)) entityDataCoaster.transform.SetAsFirstSibling();
			if (isOpen) {
				// Each entity moved to the front in turn ends up in reverse array order.
				foreach (var collectionButton in collectionButtons)
					if (collectionButton.gameObject.activeSelf)
						collectionButton.entity.transform.SetAsFirstSibling();
			}
			else {
				int count = 0;
				// Counts the stacked entities first, because each one's offset depends on the
				// total. Open/close buttons are left out.
				for (int i = collectionButtons.Length - 1; i >= 0; i--) {
					var collectionButton = collectionButtons[i];
					if ((collectionButton.gameObject.activeSelf) && (!collectionButton.isOpenClose))
						count ++;
				}
				int stackIndex = 0;
				// Offsets are scaled by the root canvas scale factor so the fan keeps its
				// proportions at any screen size.
				float sf = transform.root.GetComponent<Canvas>().scaleFactor;
				for (int i = collectionButtons.Length - 1; i >= 0; i--) {
					var collectionButton = collectionButtons[i];
					if ((collectionButton.gameObject.activeSelf) && (!collectionButton.isOpenClose)) {
						collectionButton.entity.transform.SetAsFirstSibling();
						// Offset is stackIndex*185*sf/count - 380*sf, so the stack spans 185 units
						// starting 380 to the left. With count 4 and sf 1, the offsets are -380,
						// -333.75, -287.5 and -241.25. Count is at least 1 whenever this runs,
						// because the same condition was counted above.
						collectionButton.entity.GetComponent<RectTransform>().position = transform.GetComponent<RectTransform>().position + Vector3.right * ((stackIndex * 185 * sf / count)  - (380 * sf));
						stackIndex++;
					}
				}
			}
			// When open, the coaster is moved to the front last, so it leads the entities placed
			// above.
			if (entityDataCoaster && (isOpen)) entityDataCoaster.transform.SetAsFirstSibling();
			// Redraws this button without calling RefreshCards again.
			Refresh(false, false, false, true);
		}
	}
	
	public void Ui_Open() {
		SetOpenClose(true);
	}
	
	public void Ui_Close() {
		SetOpenClose(false);
	}
	
	/// <summary>
	/// The parameter hides the field of the same name. Every active button gets the same value and
	/// refreshes without recurse, so the open/close button also rebuilds the card arrangement.
	/// </summary>
	public void SetOpenClose(bool isOpen) {
		var collectionButtons = FindObjectsOfType<CollectionButton>();
		if (collectionButtons != null) {
			foreach (var collectionButton in collectionButtons) {
				if (collectionButton.gameObject.activeSelf) {
					collectionButton.isOpen = isOpen;
					collectionButton.Refresh(false, false, false, false);
				}
			}
		}
	}
}
