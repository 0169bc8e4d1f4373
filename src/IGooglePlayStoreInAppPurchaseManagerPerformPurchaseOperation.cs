/*
 * Disposable purchase operation exposing a Unity Coroutine and a typed return value.
 */
using System;
using UnityEngine;

public interface IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperation : IDisposable
{
	Coroutine UnityCoroutine
	{
		get;
	}

	IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperationReturnValue GetReturnValue ();
}
