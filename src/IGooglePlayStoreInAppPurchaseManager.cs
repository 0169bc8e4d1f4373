/*
 * Disposable purchase manager whose calls take a CoroutineManager and return operation objects
 * that expose a Unity coroutine and a result.
 */
using System;

public interface IGooglePlayStoreInAppPurchaseManager : IDisposable
{
	IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperation PerformPurchase (CoroutineManager coroutineManager, string productType, string productCode, string developerPayload);

	IGooglePlayStoreInAppPurchaseManagerGetPurchaseDetailsOperation GetPurchaseDetails (CoroutineManager coroutineManager);
}
