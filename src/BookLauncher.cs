/*
 * Launches one installed book revision at a time through a book engine. startBook looks the book
 * up in readerData and picks its installed full or sample revision. It then checks the install
 * state, engine availability and data format version, and gives the engine a
 * ReaderStoreBookEngineClient whose launch and exit callbacks lead back to OnLaunched and OnExit.
 * currentRevision acts as the busy marker: it is cleared when a later check or LaunchBook fails,
 * and on exit, so a second startBook before exit throws. In each callback the caller's delegate
 * runs first, then this class updates its bookkeeping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BookLauncher {
	
	private ReaderData readerData;
	private ReaderDownloadManager readerDownloadManager;
	private ReadStatisticsManager readStatisticsManager;
	private ReaderAnalytics readerAnalytics;

	private BookEngineManager bookEngineManager;
	private RDRevision currentRevision;

	public delegate void OnLaunchedCallbackDelegate();
	public delegate void OnExitCallbackDelegate(string reason);

	private OnLaunchedCallbackDelegate onLaunchedCallbackDelegate;
	private OnExitCallbackDelegate onExitCallbackDelegate;

	public BookLauncher(ReaderData readerData, ReaderDownloadManager readerDownloadManager, ReadStatisticsManager readStatisticsManager, ReaderAnalytics readerAnalytics, BookEngineManager bookEngineManager)
	{
		this.readerData = readerData;
		this.readerDownloadManager = readerDownloadManager;
		this.readStatisticsManager = readStatisticsManager;
		this.readerAnalytics = readerAnalytics;
		this.bookEngineManager = bookEngineManager;
	}

	public void startBook(string bookId, BookRevisionType type, OnLaunchedCallbackDelegate onLaunchedCallbackDelegate, OnExitCallbackDelegate onExitCallbackDelegate)
	{
		if (currentRevision != null) {
			throw new BookLaunchMultipleBookLaunchException("Another book already launched", bookId, type);
		}

		// An unknown bookId falls through to the else branch, which throws
		// BookLaunchBookRevisionNotAvailableException.
		if (readerData.bookCollection.ContainsKey(bookId)) {

			RDBook book = readerData.bookCollection[bookId];
			currentRevision = null;
			if (type == BookRevisionType.FULL_REVISION) {
				if (book.installedFullRevision != null) {
					currentRevision = book.installedFullRevision;
				}
			}
			else if (type == BookRevisionType.SAMPLE_REVISION) {
				if (book.installedSampleRevision != null) {
					currentRevision = book.installedSampleRevision;
				}
			}

			// Also reached when the requested type is neither FULL_REVISION nor SAMPLE_REVISION.
			if (currentRevision == null) {
				throw new BookLaunchFailedToOperateException("Book revision does not exist", bookId, type);
			}

			// Clearing currentRevision before each throw from here on keeps a failed launch from
			// blocking the next startBook.
			if (currentRevision.mediaState != MediaState.INSTALLED) {
				currentRevision = null;
				throw new BookLaunchFailedToOperateException("Book revision is not fully installed", bookId, type);
			}

			IBookEngine bookEngine = null;
			// An engine string the manager does not know raises KeyNotFoundException, which
			// becomes BookLaunchBookEngineNotSupportedException below.
			try {
				bookEngine = bookEngineManager.getBookEngineByName(currentRevision.bookVariantBookEngineString);
			}
			catch (KeyNotFoundException) {
			}
			if (bookEngine == null) {
				currentRevision = null;
				throw new BookLaunchBookEngineNotSupportedException(String.Empty, bookId, type);
			}

			// The sign of the result picks the outcome: positive means the engine is too old,
			// negative means the revision is, and zero continues. Example: a result of 1 throws
			// BookLaunchBookEngineOutdatedException.
			int bookEngineVersionCheck = bookEngine.IsBookDataFormatVersionSupported(currentRevision.bookApiVersion);

			if (bookEngineVersionCheck > 0) {
				currentRevision = null;
				throw new BookLaunchBookEngineOutdatedException("Book Engine Outdated", bookId, type);
			}

			if (bookEngineVersionCheck < 0) {
				currentRevision = null;
				throw new BookLaunchBookRevisionOutdatedException("Book Revision Outdated", bookId, type);
			}

			// The client carries the book id, type, free flag and subscription id, which it uses
			// for reading statistics and analytics.
			ReaderStoreBookEngineClient readerStoreBookEngineClient = new ReaderStoreBookEngineClient(readStatisticsManager, readerAnalytics, bookId, type, book.isFreeBook, book.subscriptionId);
			readerStoreBookEngineClient.onLaunchedCallbackDelegate = new OnLaunchedCallbackDelegate(OnLaunched);
			readerStoreBookEngineClient.onExitCallbackDelegate = new OnExitCallbackDelegate(OnExit);

			// The caller's delegates are stored before LaunchBook, since the engine may call back
			// during the call. If LaunchBook throws, currentRevision is cleared.
			this.onLaunchedCallbackDelegate = onLaunchedCallbackDelegate;
			this.onExitCallbackDelegate = onExitCallbackDelegate;

			try {
				bookEngine.LaunchBook("file://" + currentRevision.unzippedFileLocation, "file://" + currentRevision.personalizationFileLocation, readerStoreBookEngineClient);
			}
			catch {
				currentRevision = null;
				throw;
			}

		} else {
			throw new BookLaunchBookRevisionNotAvailableException("Book does not exist", bookId, type);
		}
    }

    /// <summary>
    /// Needs currentRevision to be set, so it relies on the engine calling it before OnExit. It
    /// records the local time, increments the read count, refreshes the library list and notifies
    /// the download manager.
    /// </summary>
    private void OnLaunched()
    {
		onLaunchedCallbackDelegate();
		currentRevision.lastOpenedTime = DateTime.Now;
        currentRevision.bookReadCount++;
        readerData.updateDisplayLibraryList();
		readerDownloadManager.bookLaunched();
    }

    /// <summary>
    /// Clearing currentRevision here is what lets the next startBook proceed. After that the named
    /// scene loads and the orientation is set to landscape left.
    /// </summary>
    private void OnExit(string reason)
    {
    	onExitCallbackDelegate(reason);
    	readerDownloadManager.bookExited();
		currentRevision = null;
		Application.LoadLevel("ReaderNativeStoreUiBackEnd");
		Screen.orientation = ScreenOrientation.LandscapeLeft;
    }

    /// <summary>
    /// Public entry into the same exit path, for exits reported outside the engine client.
    /// </summary>
    public void TelrotecOnExit(string reason)
    {
    	OnExit(reason);
    }
}
