using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The driving part of ReaderBookDownloader: asks the server for the revision's data URL,
/// transfers the zip into "zipfile/&lt;revisionId&gt;/" with a ZipFileDownloader, reports progress
/// and the transfer start/stop events, then installs it. The finish callback runs once the
/// downloader is done with (complete, failed or cancelled), but not while the install is paused.
/// </summary>
public partial class ReaderBookDownloader
{
		public ImprovedCoroutine startDownload() {
			return coroutineManager.StartImprovedCoroutine(finishWhenDone(downloadEnumerator()));
		}

		/// <summary>
		/// Retries the install of a downloader whose install was refused (PAUSED).
		/// </summary>
		public ImprovedCoroutine resumeInstall() {
			return coroutineManager.StartImprovedCoroutine(finishWhenDone(checkedInstallEnumerator()));
		}

		private IEnumerator finishWhenDone(IEnumerator enumerator) {
			try {
				ImprovedCoroutine coroutine = coroutineManager.StartImprovedCoroutine(enumerator);
				yield return coroutine.UnityCoroutine;
				coroutine.CheckForException();
			} finally {
				if (this.state != DownloaderState.PAUSED) {
					if (this.state != DownloaderState.COMPLETE && this.state != DownloaderState.CANCEL) {
						this.state = DownloaderState.FAILED;
					}
					this.downloadFinishsCallback(this);
				}
			}
		}

		private IEnumerator downloadEnumerator() {
			this.state = DownloaderState.GETTING_URL;
			this.revision.mediaState = MediaState.DOWNLOADING;
			this.readerMain.readerData.readerDataChangedNotification.sendBookChangedNotification(this.book);

			ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiRequestBookDataDownloadReturnValue> apiCall = this.serverApiCallManager.RequestBookDataDownload(this.revision.revisionId);
			yield return apiCall.LaunchAsCoroutine();
			string url = null;
			try {
				url = apiCall.GetReturnValue().bookDataUrl;
			} catch (ReaderServerApiException e) {
				this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
				throw TranslateServerApiException(e);
			}

			if (this.state == DownloaderState.CANCEL) {
				this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
				yield break;
			}

			// A URL relative to the reader server is taken from that server.
			Uri uri = new Uri(new Uri("https://" + this.readerMain.readerData.serverHost + "/"), url);
			this.fileName = Path.GetFileName(uri.AbsolutePath);
			this.filePath = this.fileDirectory + "zipfile/" + this.revision.revisionId + "/" + this.fileName;
			this.downloader = new ZipFileDownloader(uri.AbsoluteUri, this.filePath, DownloadStarted, DownloadProgress, DownloadCompleted);
			this.state = DownloaderState.DOWNLOADING;
			this.downloader.startDownload();

			while (this.state == DownloaderState.DOWNLOADING) {
				sendPendingTransferEvents();
				yield return null;
			}
			sendPendingTransferEvents();
			if (this.shouldSendDownloadStopCallback) {
				this.sendBookDownloadTransferStopEvent();
			}

			if (this.state != DownloaderState.DOWNLOAD_COMPLETE) {
				this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
				this.readerMain.readerData.readerDataChangedNotification.sendBookChangedNotification(this.book);
				if (this.state == DownloaderState.FAILED) {
					throw new DownloadFailedToDownloadException("Download error while transferring the book data:", this.bookId, this.type, this.downloadError);
				}
				yield break;
			}

			this.revision.zippedFileLocation = this.filePath;
			this.revision.downloadProgress = 100;

			ImprovedCoroutine installCoroutine = coroutineManager.StartImprovedCoroutine(checkedInstallEnumerator());
			yield return installCoroutine.UnityCoroutine;
			installCoroutine.CheckForException();
		}

		/// <summary>
		/// The install looks the revision's engine up by name; an engine this reader does not have
		/// fails the download as not supported.
		/// </summary>
		private IEnumerator checkedInstallEnumerator() {
			ImprovedCoroutine installCoroutine = coroutineManager.StartImprovedCoroutine(installEnumerator());
			yield return installCoroutine.UnityCoroutine;
			try {
				installCoroutine.CheckForException();
			} catch (KeyNotFoundException e) {
				this.state = DownloaderState.FAILED;
				this.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
				throw new DownloadBookEngineNotSupportedException("Book engine \"" + this.revision.bookVariantBookEngineString + "\" is not supported", this.bookId, this.type, e);
			}
		}

		/// <summary>
		/// Runs on the main thread: moves what the download thread recorded into the revision and
		/// sends the start event once it is known.
		/// </summary>
		private void sendPendingTransferEvents() {
			bool sendStart;
			int currentProgress;
			lock (progressLock) {
				sendStart = this.shouldSendDownloadStartCallback;
				this.shouldSendDownloadStartCallback = false;
				currentProgress = this.progress;
			}
			if (sendStart) {
				this.sendBookDownloadTransferStartEvent();
			}
			if (currentProgress != this.revision.downloadProgress) {
				this.revision.downloadProgress = currentProgress;
				this.readerMain.readerData.readerDataChangedNotification.sendBookRevisionDownloadProgressChangedNotification(this.revision);
			}
		}

		private DownloadException TranslateServerApiException(ReaderServerApiException e) {
			string message = "Error while requesting the book data download: " + e.Message;
			if (e is ReaderServerApiServerConnectionException) {
				return new DownloadReaderServerConnectionException(message, this.bookId, this.type, e);
			}
			ReaderServerApiErrorException apiError = e as ReaderServerApiErrorException;
			if (apiError != null) {
				switch (apiError.ErrorCode) {
				case EnumTypes.ServerAPIError.SERVER_API_VERSION_NO_LONGER_SUPPORTED:
					return new DownloadServerApiVersionNoLongerSupportedException(message, this.bookId, this.type, e);
				case EnumTypes.ServerAPIError.SERVER_DOWN_FOR_MAINTENANCE:
					return new DownloadServerDownForMaintenanceException(message, this.bookId, this.type, e);
				case EnumTypes.ServerAPIError.SESSION_EXPIRED:
				case EnumTypes.ServerAPIError.SESSION_STALE:
				case EnumTypes.ServerAPIError.INVALID_SESSION:
					return new DownloadBadUserSessionException(message, this.bookId, this.type, e);
				case EnumTypes.ServerAPIError.UNKNOWN_USER_ACCOUNT:
				case EnumTypes.ServerAPIError.BLOCKED_USER_ACCOUNT:
				case EnumTypes.ServerAPIError.CLOSED_USER_ACCOUNT:
					return new DownloadBadUserAccountException(message, this.bookId, this.type, e);
				}
			}
			return new DownloadException(message, this.bookId, this.type, e);
		}
}
