/*
 * Shows one named statistic as a row: a localized label, an icon, tooltip text, the current value
 * and, optionally, the change to a next value. Refresh turns statName into localization keys and a
 * sprite. It then formats fvalue as a duration or as a currency-style number and writes the
 * difference to fnextValue into the add text. After that it starts a coroutine that waits for the
 * parent animator to finish its transition. It then re-enables the add text's LayoutMaxSize.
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

public class StatItem : MonoBehaviour {
	
	[SerializeField] private Image addBack;
	[SerializeField] private Image back;
	[SerializeField] private Image icon;
	[SerializeField] private Text label;
	
	[SerializeField] public Text stat;
	[SerializeField] public Text add;
	
	[SerializeField] private Sprite ExcitementSprite;
	[SerializeField] private Sprite IntensitySprite;
	[SerializeField] private Sprite NauseaSprite;
	[SerializeField] private Sprite FunSprite;
	[SerializeField] private Sprite FoodSprite;
	[SerializeField] private Sprite HygieneSprite;
	[SerializeField] private Sprite StorageSprite;
	[SerializeField] private Sprite DurabilitySprite;
	[SerializeField] private Sprite MaxCapacitySprite;
	[SerializeField] private Sprite DecorationSprite;
	[SerializeField] private Sprite RangeSprite;
	[SerializeField] private Sprite LengthSprite;
	
	[SerializeField] private StatTooltip statTooltip;
	
	/// <summary>
	/// Selects the switch case in Refresh. Names with no case are shown as they are, without an
	/// icon or tooltip.
	/// </summary>
	[NonSerialized] public string statName;
	/// <summary>
	/// Both values are truncated to int before display and comparison, so 10.2 and 10.9 both show
	/// as 10 and count as equal.
	/// </summary>
	[NonSerialized] public float fvalue;
	[NonSerialized] public float fnextValue;
	[NonSerialized] public int level;
	/// <summary>
	/// When true, values are treated as minutes and formatted with InfoPanel.MinutesToDaysAndHours.
	/// </summary>
	[NonSerialized] public bool isDayHour;
	
	/// <summary>
	/// Passing false for withAdd leaves the add text untouched and skips the resize coroutine.
	/// </summary>
	public void Refresh(bool withAdd = true) {
		
		// Re-enabled on every call because several cases below turn it off, and a reused item
		// would otherwise stay iconless.
		icon.enabled = true;

		switch (statName) {
			case "Excitement":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__excitement");
				icon.sprite = ExcitementSprite;
				statTooltip.SetString("view__stats__name__building__excitement", "view__stats__desc__building__excitement");
				break;
			case "Intensity":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__intensity");
				icon.sprite = IntensitySprite;
				statTooltip.SetString("view__stats__name__building__intensity", "view__stats__desc__building__intensity");
				break;
			case "Nausea":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__nausea");
				icon.sprite = NauseaSprite;
				statTooltip.SetString("view__stats__name__building__nausea", "view__stats__desc__building__nausea");
				break;
			case "Fun":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__fun");
				icon.sprite = FunSprite;
				statTooltip.SetString("view__stats__name__building__fun", "view__stats__desc__building__fun");
				break;
			case "Food":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__food");
				icon.sprite = FoodSprite;
				statTooltip.SetString("view__stats__name__building__food", "view__stats__desc__building__food");
				break;
			case "Hygiene":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__hygiene");
				icon.sprite = HygieneSprite;
				statTooltip.SetString("view__stats__name__building__hygiene", "view__stats__desc__building__hygiene");
				break;
			case "MaxStorage":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__max_storage");
				icon.sprite = StorageSprite;
				statTooltip.SetString("view__stats__name__building__max_storage", "view__stats__desc__building__max_storage");
				break;
			case "Durability":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__durability");
				icon.sprite = DurabilitySprite;
				statTooltip.SetString("view__stats__name__building__durability", "view__stats__desc__building__durability");
				break;
			// Shares the Durability sprite. MaxLoad and Load, and the two length stats, also share
			// sprites in pairs.
			case "DurabilityBonus":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__durability_bonus");
				icon.sprite = DurabilitySprite;
				statTooltip.SetString("view__stats__name__building__durability_bonus", "view__stats__desc__building__durability_bonus");
				break;
			case "MaxLoad":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__max_load");
				icon.sprite = MaxCapacitySprite;
				statTooltip.SetString("view__stats__name__building__max_load", "view__stats__desc__building__max_load");
				break;
			case "DecorationBonus":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__decoration_bonus");
				icon.sprite = DecorationSprite;
				statTooltip.SetString("view__stats__name__building__decoration_bonus", "view__stats__desc__building__decoration_bonus");
				break;
			case "Range":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__range");
				icon.sprite = RangeSprite;
				statTooltip.SetString("view__stats__name__building__range", "view__stats__desc__building__range");
				break;
			case "LengthBonus":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__length_bonus");
				icon.sprite = LengthSprite;
				statTooltip.SetString("view__stats__name__building__length_bonus", "view__stats__desc__building__length_bonus");
				break;
			case "MaxLength":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__max_length");
				icon.sprite = LengthSprite;
				statTooltip.SetString("view__stats__name__building__max_length", "view__stats__desc__building__max_length");
				break;
			case "Load":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__load");
				icon.sprite = MaxCapacitySprite;
				statTooltip.SetString("view__stats__name__building__load", "view__stats__desc__building__load");
				break;
			case "Storage":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__storage");
				icon.sprite = StorageSprite;
				statTooltip.SetString("view__stats__name__building__storage", "view__stats__desc__building__storage");
				break;
			case "Decoration":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__decoration");
				icon.sprite = DecorationSprite;
				statTooltip.SetString("view__stats__name__building__decoration", "view__stats__desc__building__decoration");
				break;
			// Revenue and quality price rows have no icon.
			case "HourlyRevenue":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__hourly_revenue");
				icon.enabled = false;
				statTooltip.SetString("view__stats__name__building__hourly_revenue", "view__stats__desc__building__hourly_revenue");
				break;
			case "QualityPrice":
				label.text = Localization.Instance.GetLocalizedString("view__stats__name__building__quality_price");
				icon.enabled = false;
				statTooltip.SetString("view__stats__name__building__quality_price", "view__stats__desc__building__quality_price");
				break;
			default:
				label.text = statName;
				icon.enabled = false;
				// Unknown stats get no tooltip, so the tooltip object is deactivated.
				statTooltip.gameObject.SetActive(false);
				break;
		}
		
		if (isDayHour) {
			// The (int) cast truncates toward zero, so 90.7 becomes 90 minutes.
			stat.text = $"{InfoPanel.MinutesToDaysAndHours((int)fvalue)}";
			
		}
		else {
			stat.text = Localization.Instance.StringFormatGameCurrency((int)fvalue);
		}
		// Only the two length stats get a meter suffix. The same check repeats for the difference
		// text.
		if ((statName == "LengthBonus") || (statName == "MaxLength")) {
			stat.text += " " + Localization.Instance.GetLocalizedString("generic__meter");
		}

		if (withAdd && add) {
			// Cleared first so an earlier difference does not remain when the values now match.
			add.text = string.Empty;
			addBack.enabled = false;
			
			// Equal truncated values leave the add text empty and its background hidden.
			if ((int)fnextValue != (int)fvalue) {
				
				if (isDayHour) {
					var remaining = TimeSpan.FromMinutes((int)fnextValue - (int)fvalue);
					// Only increases are shown for durations. For example, 30 extra minutes gives
					// TotalHours 0.5 and is shown, while a negative difference leaves the text
					// empty.
					if (remaining.TotalHours > 0) {
						add.text = $"+{InfoPanel.MinutesToDaysAndHours((int)fnextValue - (int)fvalue)}";
						addBack.enabled = true;
					}
				} else {
					int difference = ((int)fnextValue - (int)fvalue);
					string sign = string.Empty;
					// Only positive differences get a "+". No sign is added for negative ones
					// here.
					if (difference > 0) sign = "+";
					add.text = $"{sign}{Localization.Instance.StringFormatGameCurrency(difference)}";
					if ((statName == "LengthBonus") || (statName == "MaxLength")) {
						add.text += " " + Localization.Instance.GetLocalizedString("generic__meter");
					}
					addBack.enabled = true;
				}
			}
			// Started even when no difference is shown, so the add text is refitted after any
			// refresh that includes it.
			StartCoroutine(DelayResizeAfterAnim());
		}
	}

	/// <summary>
	/// Does nothing if no parent has an Animator.
	/// </summary>
	private IEnumerator DelayResizeAfterAnim() {
		Animator animator = GetComponentInParent<Animator>();
		if (animator) {
			// Waits one frame first so the animator has begun its state before it is polled.
			yield return null;
			// Keeps waiting only while layer 0 is in a transition and its normalized time is at
			// most 1. It also stops if the animator is destroyed.
			while (animator && (animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1f && animator.IsInTransition(0))) {
				yield return null;
			}
			if (add) {
				LayoutMaxSize layoutMaxSize = add.GetComponent<LayoutMaxSize>();
				if (layoutMaxSize) {
					// Turning the component off and on runs its OnDisable and OnEnable, refitting
					// the text to its size after the animation.
					layoutMaxSize.enabled = false;
					layoutMaxSize.enabled = true;
				}
			}
		}
	}
}
