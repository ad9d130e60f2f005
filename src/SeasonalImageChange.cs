/*
 * Sets an Image's sprite to a default or Christmas variant from SeasonalManager's state, once at
 * Start and again on each enable or disable SeasonalEvent. Registration for those events happens
 * in Start and is undone in OnDestroy.
 */
using System;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SeasonalImageChange : MonoBehaviour, IEventObserver
{
	private Image imageToChange;

	[SerializeField]
	private Sprite defaultSprite;

	[SerializeField]
	private Sprite xmasSprite;

	protected void Awake()
	{
		imageToChange = base.gameObject.GetComponent<Image>();
	}

	protected void Start()
	{
		EventSystem.Register(this, typeof(SeasonalEvent));
		EnableSeasonal();
	}

	private void OnDestroy()
	{
		EventSystem.Unregister(this, typeof(SeasonalEvent));
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is SeasonalEvent)
		{
			switch ((SeasonalEvent)gameEvent)
			{
			case SeasonalEvent.DisableSeasonal:
				DisableSeasonal();
				break;
			case SeasonalEvent.EnableSeasonal:
				EnableSeasonal();
				break;
			}
		}
	}

	private void EnableSeasonal()
	{
		if (imageToChange)
		{
			// The Christmas sprite is used only when the season name is exactly "Xmas" and
			// seasonal effects are not disabled; any other season or the disabled state falls back
			// to the default sprite.
			if (SeasonalManager.Instance.Seasonal != string.Empty && !SeasonalManager.Instance.IsSeasonalFXDisabled)
			{
				switch (SeasonalManager.Instance.Seasonal)
				{
				case "Xmas":
					imageToChange.sprite = xmasSprite;
					break;
				default:
					imageToChange.sprite = defaultSprite;
					break;
				}
			}
			else
			{
				imageToChange.sprite = defaultSprite;
			}
		}
	}

	/// <summary>
	/// Restores the default sprite regardless of the current season.
	/// </summary>
	private void DisableSeasonal()
	{
		if (imageToChange)
		{
			imageToChange.sprite = defaultSprite;
		}
	}
}
