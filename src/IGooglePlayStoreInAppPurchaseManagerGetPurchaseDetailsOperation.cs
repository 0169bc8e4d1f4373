/*
 * Disposable operation exposing a Unity Coroutine to wait on and a purchase-details list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IGooglePlayStoreInAppPurchaseManagerGetPurchaseDetailsOperation : IDisposable
{
	Coroutine UnityCoroutine
	{
		get;
	}

	List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails> GetReturnValue ();
}
