/*
 * Popup exposing its Unity coroutine and the mode it exited with.
 */
using UnityEngine;

public interface ISubscriptionExpirationPopup
{
	Coroutine UnityCoroutine
	{
		get;
	}

	SubscriptionExpirationPopupExitMode GetExitMode ();
}
