using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Social;
using UnityEngine;

/// <summary>
/// Shows the announcements of the Announcements table in AnnouncementView. One asked for while a
/// full-screen view holds the screen (the gifts view) waits until that view says the screen is
/// free again.
/// </summary>
public class AnnouncementManager
{
	private const string ANNOUNCEMENTS_TABLE = "Announcements";
	private const string PREFAB_PATH = "Announcements/";

	private static AnnouncementManager instance;

	private List<AnnouncementData> announcements = new List<AnnouncementData>();
	private Announcement shownAnnouncement;
	private AnnouncementData pending;

	public static AnnouncementManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AnnouncementManager();
			}
			return instance;
		}
	}

	public void Initialize()
	{
		announcements = GameDataManager.GetListFromDatabase<AnnouncementData>(ANNOUNCEMENTS_TABLE) ?? new List<AnnouncementData>();
		pending = null;
	}

	public void Dispose()
	{
		UnloadAnnouncements();
		pending = null;
		instance = null;
	}

	/// <summary>
	/// Opens the announcement of that name; while the gifts view is open it waits for
	/// ReadyToShowAnnouncement.
	/// </summary>
	public void ShowAnnouncement(string assetName)
	{
		AnnouncementData data = GetAnnouncementData(assetName);
		if (data == null)
		{
			return;
		}
		if (ViewManager.Instance.IsActiveView(ViewRegistry.SOCIAL_GIFTS))
		{
			pending = data;
			return;
		}
		Show(data);
	}

	/// <summary>
	/// The screen is free again: a waiting announcement is shown.
	/// </summary>
	public void ReadyToShowAnnouncement()
	{
		if (pending != null)
		{
			AnnouncementData data = pending;
			pending = null;
			Show(data);
		}
	}

	/// <summary>
	/// True while an announcement waits or is on screen.
	/// </summary>
	public bool HasAnnouncementToShow()
	{
		return pending != null || (shownAnnouncement != null && ViewManager.Instance.IsActiveView(ViewRegistry.ANNOUNCEMENT));
	}

	/// <summary>
	/// Drops the announcement content once its view closes.
	/// </summary>
	public void UnloadAnnouncements()
	{
		if (shownAnnouncement != null)
		{
			Object.Destroy(shownAnnouncement.gameObject);
		}
		shownAnnouncement = null;
	}

	private void Show(AnnouncementData data)
	{
		if (ViewManager.Instance.IsActiveView(ViewRegistry.ANNOUNCEMENT))
		{
			return;
		}
		UnloadAnnouncements();
		GameObject prefab = Resources.Load<GameObject>(PREFAB_PATH + data.assetName);
		GameObject content = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject(data.assetName);
		Announcement announcement = content.GetComponent<Announcement>();
		if (announcement == null)
		{
			announcement = content.AddComponent<Announcement>();
		}
		announcement.SetAnnouncementData(data);
		shownAnnouncement = announcement;
		ViewManager.Instance.AddView(ViewRegistry.ANNOUNCEMENT, announcement);
	}

	private AnnouncementData GetAnnouncementData(string assetName)
	{
		for (int i = 0; i < announcements.Count; i++)
		{
			if (announcements[i].assetName == assetName)
			{
				return announcements[i];
			}
		}
		return null;
	}
}
