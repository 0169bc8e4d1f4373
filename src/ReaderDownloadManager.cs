/*
 * Each downloadBookRevision call sets up the revision in the book's installing slot and adds a
 * ReaderBookDownloader to the downloaders list. It then starts processQueueEnumerator if no queue
 * coroutine is running. That coroutine runs the WAITING downloaders one after another. When a
 * downloader is done it calls downloadFinished, which removes it from the list, promotes its
 * revision to the installed slot if it completed, and saves the reader data. Before installing, a
 * downloader asks allowInstall, which is false while a book is launched; bookExited resumes the
 * installs that were paused meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Queues book revision downloads and runs them one at a time with a ReaderBookDownloader each.
/// A revision is downloaded into the book's installing slot and moves to the installed slot
/// (replacing an older installed revision) once installed. Installs wait while a book is open.
/// </summary>
public class ReaderDownloadManager
{
	public delegate void BookDownloadTransferStartCallbackDelegate(bookDownloadTransferStartCallbackResult eventDetail);
	public delegate void BookDownloadTransferStopCallbackDelegate(bookDownloadTransferStopCallbackResult eventDetail);
	public delegate void DetachDownloadCompleteNotificationCallbackDelegate();

	/// <summary>
	/// Raised through sendTransferStartEvent and sendTransferStopEvent, which the downloaders call;
	/// a null delegate means no listener and the event is dropped.
	/// </summary>
	public BookDownloadTransferStartCallbackDelegate bookDownloadTransferStartCallbackDelegate;
	public BookDownloadTransferStopCallbackDelegate bookDownloadTransferStopCallbackDelegate;
	/// <summary>
	/// Called only when a download completes while the manager is detached.
	/// </summary>
	public DetachDownloadCompleteNotificationCallbackDelegate detachDownloadCompleteNotificationCallbackDelegate;

	private CoroutineManager coroutineManager;
	private List<ReaderBookDownloader> downloaders = new List<ReaderBookDownloader>();
	/// <summary>
	/// True while a processQueueEnumerator coroutine is running, so a second one is never started;
	/// it is reset in that coroutine's finally block.
	/// </summary>
	private bool processingQueue = false;
	/// <summary>
	/// Read through allowInstall, which every downloader is given as a callback.
	/// </summary>
	private bool bookIsLaunched = false;
	private bool detached = false;
	private ReaderMain readerMain;

	public ReaderDownloadManager(CoroutineManager coroutineManager)
	{
		this.coroutineManager = coroutineManager;
	}

	/// <summary>
	/// ReaderMain creates this manager in its Awake, so it is looked up by name on first use.
	/// </summary>
	private ReaderMain ReaderMain {
		get {
			if (readerMain == null) {
				readerMain = GameObject.Find("ReaderMain").GetComponent<ReaderMain>();
			}
			return readerMain;
		}
	}

	private ReaderData ReaderData {
		get { return ReaderMain.readerData; }
	}

	public void downloadBookRevision(string bookId, BookRevisionType type)
	{
		// Throws for an unknown book or for a book with no latest revision of the requested type.
		if (!ReaderData.bookCollection.ContainsKey(bookId)) {
			throw new DownloadBookRevisionNotAvailableException("Book does not exist", bookId, type);
		}
		RDBook book = ReaderData.bookCollection[bookId];
		RDRevision latest = (type == BookRevisionType.FULL_REVISION) ? book.latestFullRevision : book.latestSampleRevision;
		if (latest == null) {
			throw new DownloadBookRevisionNotAvailableException("Book has no revision of this type", bookId, type);
		}
		// A repeated request for the same book and type is ignored while its downloader is still
		// listed.
		if (findDownloader(bookId, type) != null) {
			return;
		}

		RDRevision installed = getInstalledRevision(book, type);
		// Nothing to do if the latest revision is already fully installed.
		if (installed != null && installed.mediaState == MediaState.INSTALLED && installed.revisionId == latest.revisionId) {
			return;
		}
		RDRevision target = getInstallingRevision(book, type);
		// If the installing slot already holds the latest revision (for example a partial
		// download), it is reused so the transfer resumes. Otherwise a copy of the latest revision
		// replaces it. For example, with installing A and latest B, A's files are deleted and a
		// new B is set.
		if (target == null || target.revisionId != latest.revisionId) {
			// Files are kept if the installing revision is also the installed one, because the
			// installed slot still uses them.
			if (target != null && (installed == null || target.revisionId != installed.revisionId)) {
				deleteRevisionFiles(target);
			}
			target = new RDRevision(latest);
			setInstallingRevision(book, type, target);
		}
		target.mediaState = MediaState.DOWNLOAD_WAITING;
		target.startDownloadTime = DateTime.Now;

		downloaders.Add(new ReaderBookDownloader(ReaderData.ServerApiCallManager, coroutineManager, ReaderData.fileDirectory, book, target, bookId, type,
		                                         downloadFinished, allowInstall, ReaderMain, sendTransferStartEvent, sendTransferStopEvent));
		ReaderData.updateDownloadedAndUpdateBook();
		ReaderData.updateDisplayLibraryList();
		ReaderData.readerDataChangedNotification.sendBookChangedNotification(book);

		// A running queue coroutine finds the new downloader on its next lookup, so only an idle
		// queue needs starting.
		if (!processingQueue) {
			processingQueue = true;
			coroutineManager.StartImprovedCoroutine(processQueueEnumerator());
		}
	}

	/// <summary>
	/// A transfer in progress stops at its next read and keeps its partial file; a download that
	/// has not started yet is dropped from the queue. Either way the revision is left partially
	/// downloaded, so downloading it again resumes.
	/// </summary>
	public void stopDownloadBookRevision(string bookId, BookRevisionType type)
	{
		ReaderBookDownloader downloader = findDownloader(bookId, type);
		if (downloader == null) {
			return;
		}
		// Downloaders in GETTING_URL, DOWNLOADING or INSTALLING have a running coroutine that ends
		// in downloadFinished and removes them. Any other downloader has no such coroutine, so it
		// is removed and marked here.
		DownloaderState state = downloader.state;
		downloader.stopDownload();
		if (state != DownloaderState.DOWNLOADING && state != DownloaderState.GETTING_URL && state != DownloaderState.INSTALLING) {
			downloaders.Remove(downloader);
			downloader.revision.mediaState = MediaState.PARTIALLY_DOWNLOADED;
			ReaderData.readerDataChangedNotification.sendBookChangedNotification(downloader.book);
		}
	}

	public void deleteDownloadBookRevision(string bookId, BookRevisionType type)
	{
		if (!ReaderData.bookCollection.ContainsKey(bookId)) {
			throw new DownloadBookRevisionNotAvailableException("Book does not exist", bookId, type);
		}
		RDBook book = ReaderData.bookCollection[bookId];
		ReaderBookDownloader downloader = findDownloader(bookId, type);
		if (downloader != null) {
			downloader.stopDownload();
			downloaders.Remove(downloader);
		}
		// Both slots' files are deleted and both slots cleared; deleteRevisionFiles ignores a null
		// revision.
		deleteRevisionFiles(getInstalledRevision(book, type));
		deleteRevisionFiles(getInstallingRevision(book, type));
		setInstalledRevision(book, type, null);
		setInstallingRevision(book, type, null);

		ReaderData.updateDownloadedAndUpdateBook();
		ReaderData.updateDisplayLibraryList();
		ReaderData.readerDataChangedNotification.sendBookChangedNotification(book);
		ReaderData.writeDataToFile();
	}

	/// <summary>
	/// Downloads the latest revision of every book in the update list: the full revision of an
	/// owned book, the sample otherwise.
	/// </summary>
	public void updateAllBook()
	{
		// The loop iterates a snapshot, so changes that downloadBookRevision makes to the reader
		// data lists do not disturb the enumeration.
		foreach (string bookId in new List<string>(ReaderData.displayUpdateBookCollection)) {
			RDBook book = ReaderData.bookCollection[bookId];
			downloadBookRevision(bookId, book.currentlyOwned ? BookRevisionType.FULL_REVISION : BookRevisionType.SAMPLE_REVISION);
		}
	}

	public void startAutoUpdate()
	{
		if (ReaderData.ShouldAutoUpdate) {
			updateAllBook();
		}
	}

	/// <summary>
	/// Queues again the downloads that were waiting or running when the app last stopped, then
	/// starts the automatic update.
	/// </summary>
	public void resumeAllDownload()
	{
		foreach (RDBook book in new List<RDBook>(ReaderData.bookCollection.Values)) {
			foreach (BookRevisionType type in new BookRevisionType[] { BookRevisionType.FULL_REVISION, BookRevisionType.SAMPLE_REVISION }) {
				// A revision is resumed only if it was left waiting, downloading or installing.
				if (isInterrupted(getInstallingRevision(book, type))) {
					downloadBookRevision(book.bookId, type);
				}
			}
		}
		startAutoUpdate();
	}

	public void stopAllDownload()
	{
		// Once the list is cleared, the later downloadFinished call of a stopped downloader finds
		// nothing to remove.
		foreach (ReaderBookDownloader downloader in downloaders) {
			downloader.stopDownload();
		}
		downloaders.Clear();
	}

	/// <summary>
	/// Drops finished downloaders, and the sample revisions (downloading or installed) of books
	/// that are now owned, since their full revision replaces them.
	/// </summary>
	public void cleanUpDownload()
	{
		// Finished downloaders are dropped; WAITING, running and PAUSED ones stay.
		downloaders.RemoveAll(d => d.state == DownloaderState.COMPLETE || d.state == DownloaderState.CANCEL || d.state == DownloaderState.FAILED);
		foreach (RDBook book in ReaderData.bookCollection.Values) {
			// An owned book's full revision replaces its sample, so both sample slots and their
			// files are removed.
			if (book.currentlyOwned && (book.installedSampleRevision != null || book.installingSampleRevision != null)) {
				deleteDownloadBookRevision(book.bookId, BookRevisionType.SAMPLE_REVISION);
			}
		}
	}

	public void bookLaunched()
	{
		bookIsLaunched = true;
	}

	public void bookExited()
	{
		bookIsLaunched = false;
		// Each paused install is retried through resumeInstall, and its errors go to the UI
		// exception handler.
		foreach (ReaderBookDownloader downloader in downloaders.FindAll(d => d.state == DownloaderState.PAUSED)) {
			ReaderMain.readerUiExceptionHandler.HandleExceptions(downloader.resumeInstall(), "installing the book \"" + downloader.book.name + "\"").Detach();
		}
	}

	public void detachDownload()
	{
		detached = true;
		foreach (ReaderBookDownloader downloader in downloaders) {
			downloader.detachDownload();
		}
	}

	public void attachDownload()
	{
		detached = false;
		foreach (ReaderBookDownloader downloader in downloaders) {
			downloader.attachDownload();
		}
	}

	private IEnumerator processQueueEnumerator()
	{
		try {
			ReaderBookDownloader downloader;
			// The lookup runs again after each download, so a download queued meanwhile is also
			// picked up. The first WAITING downloader in list order runs next, and the loop ends
			// when none are left.
			while ((downloader = downloaders.Find(d => d.state == DownloaderState.WAITING)) != null) {
				ImprovedCoroutine coroutine = ReaderMain.readerUiExceptionHandler.HandleExceptions(downloader.startDownload(), "downloading the book \"" + downloader.book.name + "\"");
				yield return coroutine.UnityCoroutine;
				try {
					// A failed download is only logged, so the queue goes on with the next one.
					coroutine.CheckForException();
				} catch (Exception e) {
					Debug.Log("Download of book " + downloader.bookId + " failed: " + e.Message);
				}
			}
		} finally {
			// Reset even when the coroutine ends with an exception, so a later request can start
			// the queue again.
			processingQueue = false;
		}
	}

	private bool allowInstall()
	{
		// The downloader asks this before installing; false while a book is open.
		return !bookIsLaunched;
	}

	private void downloadFinished(ReaderBookDownloader downloader)
	{
		downloaders.Remove(downloader);
		RDBook book = downloader.book;
		// The revision is promoted only if it completed and is still the one in the installing
		// slot. A delete or a newer request may have replaced it in the meantime, and then the
		// slots are left alone.
		if (downloader.state == DownloaderState.COMPLETE && getInstallingRevision(book, downloader.type) == downloader.revision) {
			RDRevision previous = getInstalledRevision(book, downloader.type);
			// The old installed revision's files are deleted unless it has the same revisionId as
			// the new one.
			if (previous != null && previous.revisionId != downloader.revision.revisionId) {
				deleteRevisionFiles(previous);
			}
			setInstalledRevision(book, downloader.type, downloader.revision);
			setInstallingRevision(book, downloader.type, null);
		}
		ReaderData.updateDownloadedAndUpdateBook();
		ReaderData.updateDisplayLibraryList();
		ReaderData.readerDataChangedNotification.sendBookChangedNotification(book);
		ReaderData.writeDataToFile();

		// The notification is sent only for a complete download while detached.
		if (detached && downloader.state == DownloaderState.COMPLETE && detachDownloadCompleteNotificationCallbackDelegate != null) {
			detachDownloadCompleteNotificationCallbackDelegate();
		}
	}

	private void sendTransferStartEvent(bookDownloadTransferStartCallbackResult eventDetail)
	{
		if (bookDownloadTransferStartCallbackDelegate != null) {
			bookDownloadTransferStartCallbackDelegate(eventDetail);
		}
	}

	private void sendTransferStopEvent(bookDownloadTransferStopCallbackResult eventDetail)
	{
		if (bookDownloadTransferStopCallbackDelegate != null) {
			bookDownloadTransferStopCallbackDelegate(eventDetail);
		}
	}

	private ReaderBookDownloader findDownloader(string bookId, BookRevisionType type)
	{
		return downloaders.Find(d => d.bookId == bookId && d.type == type);
	}

	private static bool isInterrupted(RDRevision revision)
	{
		return revision != null && (revision.mediaState == MediaState.DOWNLOAD_WAITING || revision.mediaState == MediaState.DOWNLOADING || revision.mediaState == MediaState.INSTALLING);
	}

	private void deleteRevisionFiles(RDRevision revision)
	{
		// A revision with no revisionId has no folders to delete.
		if (revision == null || revision.revisionId == null) {
			return;
		}
		// Both the unpacked book folder and the folder the zip was downloaded into are removed
		// recursively.
		foreach (string directory in new string[] { ReaderData.fileDirectory + "book/" + revision.revisionId + "/", ReaderData.fileDirectory + "zipfile/" + revision.revisionId + "/" }) {
			if (Directory.Exists(directory)) {
				Directory.Delete(directory, true);
			}
		}
	}

	private static RDRevision getInstalledRevision(RDBook book, BookRevisionType type)
	{
		return (type == BookRevisionType.FULL_REVISION) ? book.installedFullRevision : book.installedSampleRevision;
	}

	private static RDRevision getInstallingRevision(RDBook book, BookRevisionType type)
	{
		return (type == BookRevisionType.FULL_REVISION) ? book.installingFullRevision : book.installingSampleRevision;
	}

	private static void setInstalledRevision(RDBook book, BookRevisionType type, RDRevision revision)
	{
		if (type == BookRevisionType.FULL_REVISION) {
			book.installedFullRevision = revision;
		} else {
			book.installedSampleRevision = revision;
		}
	}

	private static void setInstallingRevision(RDBook book, BookRevisionType type, RDRevision revision)
	{
		if (type == BookRevisionType.FULL_REVISION) {
			book.installingFullRevision = revision;
		} else {
			book.installingSampleRevision = revision;
		}
	}
}
