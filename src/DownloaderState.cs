/// <summary>
/// Downloader states; an unset field reads WAITING, which has value zero.
/// </summary>
public enum DownloaderState
{
	WAITING,
	GETTING_URL,
	DOWNLOADING,
	DOWNLOAD_COMPLETE,
	INSTALLING,
	COMPLETE,
	CANCEL,
	FAILED,
	PAUSED
}
