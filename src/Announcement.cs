using UnityEngine;

/// <summary>
/// An announcement's content, shown inside AnnouncementView: which announcement it is, by type and
/// version.
/// </summary>
public class Announcement : MonoBehaviour
{
	[SerializeField]
	private string announcementType = string.Empty;

	[SerializeField]
	private int versionNumber;

	public string GetAnnouncementType()
	{
		return announcementType;
	}

	public int GetAnnouncementVersionNumber()
	{
		return versionNumber;
	}

	/// <summary>
	/// Fills the announcement from its row of the Announcements table.
	/// </summary>
	public void SetAnnouncementData(AnnouncementData data)
	{
		announcementType = data.announcementType ?? string.Empty;
		versionNumber = data.versionNumber;
	}
}
