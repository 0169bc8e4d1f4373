/*
 * Forwards analytics events to a callback the host assigns, first adding the book's name,
 * installed revision and free flag, all looked up in the shared reader data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReaderAnalytics
{
	public delegate void AnalyticsCallbackDelegate(string eventName, Dictionary<string, string> detail);
	ReaderData readerData;
	public AnalyticsCallbackDelegate analyticsCallbackDelegate;

	public ReaderAnalytics(ReaderData readerData)
	{
		this.readerData = readerData;
	}

	/// <summary>
	/// Add Event and Event Details and pass them to the analytics callback
	/// </summary>
	public void AddAnalyticsEvent(string eventName, Dictionary<string, string> detail)
	{

		try{
			#region MODIFY EVENT PARAMETERS
			// A missing bookId or bookVariant key, or an unknown book, throws here; the catch
			// below logs it and the event is still sent without the added details.
			RDBook book = readerData.bookCollection[detail["bookId"]];
			RDRevision revision;
			// Any variant other than exactly FULL, including a different letter case, reads the
			// sample revision.
			if( detail["bookVariant"] == "FULL" )
			{
				revision = book.installedFullRevision;
			}else{
				revision = book.installedSampleRevision;
			}
			// Adds into the caller's own dictionary; if a key is already present the call throws,
			// and any earlier additions stay in place.
			detail.Add("bookName", book.name);
			detail.Add("bookRevision", revision.revisionString);
			if(book.isFreeBook){
				detail.Add("isFree", "Y");
			}else{
				detail.Add("isFree", "N");

			}
			#endregion
		}catch(Exception e)
		{
			Debug.Log(	"ReaderAnalytics AddAnalyticsEvent ^^^^^^^^^" + e.Message);
		}



		if( analyticsCallbackDelegate != null )
		{
			analyticsCallbackDelegate (eventName, detail);
		}
	}
	public void AddAmazonFPSSubscriptionPurchaseCompleted (string productId, string productName)
	{
		Dictionary<string, string> detail = new Dictionary<string, string> ();
		detail.Add ("productId", productId);
		detail.Add ("productName", productName);
		if( analyticsCallbackDelegate != null )
		{
			analyticsCallbackDelegate ("subscriptionPurchaseCompleted", detail);
		}

	}
}
