/*
 * Engine client used by BookLauncher. Launch and exit go to the two public delegates, which
 * BookLauncher sets after construction and which are called without null checks, so both must be
 * set before the engine calls back. Active-state changes start and stop reading statistics for
 * this book. User activity is counted as an interaction, and analytics events gain the book id and
 * variant.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ReaderStoreBookEngineClient : IBookEngineClient {

	public BookLauncher.OnLaunchedCallbackDelegate onLaunchedCallbackDelegate;
	public BookLauncher.OnExitCallbackDelegate onExitCallbackDelegate;
	private ReadStatisticsManager readStatisticsManager;
	private ReaderAnalytics readerAnalytics;
	private string bookId;
	private BookRevisionType type;
	private bool isBookFree;
	private string subscriptionId;
	
	public ReaderStoreBookEngineClient(ReadStatisticsManager readStatisticsManager, ReaderAnalytics readerAnalytics, string bookId, BookRevisionType type, bool isBookFree, string subscriptionId)
	{
		this.readStatisticsManager = readStatisticsManager;
		this.readerAnalytics = readerAnalytics;
		this.bookId = bookId;
		this.type = type;
		this.isBookFree = isBookFree;
		this.subscriptionId = subscriptionId;
	}

	public void OnCanAttach()
	{

	}

	public void OnLaunched()
	{
		onLaunchedCallbackDelegate();
	}

	public void OnExit(string reason)
	{
		onExitCallbackDelegate(reason);
	}

	public void OnBookEngineActiveChanged(bool bookEngineActive)
	{
		// Becoming active starts statistics with this book's id, type, free flag and subscription
		// id; becoming inactive stops them.
		if (bookEngineActive) {
			readStatisticsManager.start(bookId, type, isBookFree, subscriptionId);
		}
		else {
			try {
				readStatisticsManager.stop();
			}
			catch (Exception e) {
				// NOTE: Exceptions thrown from ReaderStoreBookEngineClient methods are discarded as they occur across the native
				//		 code boundary (e.g., from iOS book engine source).  Please be aware of this side effect if you intend to
				//       extend or modify the implementation of this method.

				Log.E("ReaderStoreBookEngineClient.OnBookEngineActiveChanged() - Failed to stop ReadStatisticsManager due to exception being thrown.  Suppressing exception in order to ensure that currently running book can exit.  (book engine active = {0}, exception details = \"\"\"{1}\"\"\")", bookEngineActive, e);
				
				Debug.LogException(e);
			}

		}
	}

	public void OnUserActivity()
	{
		readStatisticsManager.addUserInteraction();
	}

	public void AddAnalyticsEvent(string eventName, Dictionary<string, string> detail)
	{
		// Adds to the caller's dictionary in place; Dictionary.Add throws if it already holds
		// "bookId" or "bookVariant".
		detail.Add("bookId", bookId);

		// Any type other than FULL_REVISION is tagged SAMPLE.
		if (type == BookRevisionType.FULL_REVISION)
			detail.Add("bookVariant", "FULL");
		else
			detail.Add("bookVariant", "SAMPLE");

		readerAnalytics.AddAnalyticsEvent(eventName, detail);
	}

}
