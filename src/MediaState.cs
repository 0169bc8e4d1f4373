/// <summary>
/// Media states; an unset field reads NOT_DOWNLOADED, value zero.
/// </summary>
public enum MediaState
{
	NOT_DOWNLOADED,
	DOWNLOAD_WAITING,
	PARTIALLY_DOWNLOADED,
	DOWNLOADING,
	INSTALLING,
	INSTALLED
}
