/*
 * Popup exposing its Unity coroutine and a purchase confirmation result.
 */
using UnityEngine;

public interface IPurchaseConfirmationPopup
{
	Coroutine UnityCoroutine
	{
		get;
	}

	PurchaseConfirmationPopupConfirmationResult GetConfirmationResult ();
}
