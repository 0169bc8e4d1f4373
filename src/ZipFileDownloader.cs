using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

/// <summary>
/// Downloads one file from a URL to a local location on a background thread, resuming from a
/// partial file already at that location when the server accepts a range request. The three
/// callbacks run on the download thread.
/// </summary>
public class ZipFileDownloader
{
	public delegate void DownloadStartedDelegate(Dictionary<string, object> headerField, string startReason, int startSize, string remoteUrl, int totalSize);
	public delegate void DownloadProgressDelegate(object sender, int progress);
	public delegate void DownloadCompletedDelegate(object sender, bool cancelled, Exception error, int elapsedTime, string stopReason, int stopSize);

	private const int BufferSize = 65536;

	private string url;
	private DownloadStartedDelegate downloadStarted;
	private DownloadProgressDelegate downloadProgress;
	private DownloadCompletedDelegate downloadCompleted;
	private volatile bool stopRequested = false;

	/// <summary>
	/// Local path of the (partial) file.
	/// </summary>
	public string location;

	/// <summary>
	/// Start of the current transfer; the elapsed time reported on completion is measured from it.
	/// </summary>
	public DateTime startTime;

	public ZipFileDownloader(string url, string location, DownloadStartedDelegate downloadStarted, DownloadProgressDelegate downloadProgress, DownloadCompletedDelegate downloadCompleted)
	{
		this.url = url;
		this.location = location;
		this.downloadStarted = downloadStarted;
		this.downloadProgress = downloadProgress;
		this.downloadCompleted = downloadCompleted;
	}

	public void startDownload()
	{
		Thread thread = new Thread(DownloadThreadMain);
		thread.IsBackground = true;
		thread.Start();
	}

	/// <summary>
	/// The transfer stops at its next read; the partial file is kept so a later download resumes.
	/// </summary>
	public void stopDownload()
	{
		stopRequested = true;
	}

	private void DownloadThreadMain()
	{
		bool cancelled = false;
		Exception error = null;
		long size = 0;
		startTime = DateTime.Now;

		try {
			Directory.CreateDirectory(Path.GetDirectoryName(location));
			long existingSize = File.Exists(location) ? new FileInfo(location).Length : 0;

			WebRequest request = WebRequest.Create(url);
			HttpWebRequest httpRequest = request as HttpWebRequest;
			if (httpRequest != null && existingSize > 0) {
				httpRequest.AddRange(existingSize);
			}

			using (WebResponse response = request.GetResponse()) {
				HttpWebResponse httpResponse = response as HttpWebResponse;
				bool resumed = existingSize > 0 && httpResponse != null && httpResponse.StatusCode == HttpStatusCode.PartialContent;
				size = resumed ? existingSize : 0;
				long totalSize = (response.ContentLength >= 0) ? size + response.ContentLength : 0;

				Dictionary<string, object> headerField = new Dictionary<string, object>();
				foreach (string key in response.Headers.AllKeys) {
					headerField[key] = response.Headers[key];
				}
				downloadStarted(headerField, resumed ? "Resumed" : "Started", (int)size, url, (int)totalSize);

				using (Stream input = response.GetResponseStream())
				using (FileStream output = new FileStream(location, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write)) {
					byte[] buffer = new byte[BufferSize];
					int read;
					while (!(cancelled = stopRequested) && (read = input.Read(buffer, 0, buffer.Length)) > 0) {
						output.Write(buffer, 0, read);
						size += read;
						if (totalSize > 0) {
							downloadProgress(this, (int)(size * 100 / totalSize));
						}
					}
				}
			}
		} catch (Exception e) {
			error = e;
		}

		string stopReason = cancelled ? "Cancelled" : (error != null ? "Failed" : "Completed");
		int elapsedTime = (int)(DateTime.Now - startTime).TotalMilliseconds;
		downloadCompleted(this, cancelled, error, elapsedTime, stopReason, (int)size);
	}
}
