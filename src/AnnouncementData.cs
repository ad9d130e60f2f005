using System;

/// <summary>
/// A row of the Announcements table: an announcement by name, its type ("CC" announces a new
/// challenge) and its version, which the account remembers once seen.
/// </summary>
[Serializable]
public class AnnouncementData
{
	public string assetName = string.Empty;
	public string announcementType = string.Empty;
	public int versionNumber;
}
