/*
 * Acts as one filter tab in the park entity selection view. A tap plays the tab sound unless an
 * effect is already playing, then sends this button's filter string to that view; Darken and
 * LightUp tint the icon.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class ParkEntityDataFilterButton : MonoBehaviour
{
  /// <summary>
  /// Grey level (r, g and b) of the icon while Darken is applied.
  /// </summary>
  private const float DARKENED_RGB_COLOR = 0.45f;

  [SerializeField]
  private Image filterIcon;

  [SerializeField]
  public GameObject redBadge;

  [SerializeField]
  public Text redBadgeText;

  [SerializeField]
  public Text hiddenTitleText;

  public TranslatableText hiddenTitleTextLocId;
  public string filter;

  public void Awake()
  {
    // Caches the TranslatableText on the hidden title so its localization id can be used without
    // looking it up again.
    this.hiddenTitleTextLocId = this.hiddenTitleText.gameObject.GetComponent<TranslatableText>();
  }

  public void Darken()
  {
    this.filterIcon.color = new Color(DARKENED_RGB_COLOR, DARKENED_RGB_COLOR, DARKENED_RGB_COLOR);
  }

  public void LightUp()
  {
    this.filterIcon.color = Color.white;
  }

  public void UI_ButtonTapped()
  {
    // Skips the tab sound while another effect is playing, so rapid taps do not stack sounds.
    if (!SoundManager.Instance.IsSoundFXPlaying())
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect, 1f);
    ViewManager.Instance.UpdateView(ParkEntitySelectionView.VIEW_ID, ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, this.filter);
  }
}
