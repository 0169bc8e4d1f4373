/*
 * Disposable popup exposing its Unity coroutine and a yes or no result.
 */
using System;
using UnityEngine;

public interface IYesNoConfirmationPopup : IDisposable
{
	Coroutine UnityCoroutine
	{
		get;
	}

	YesNoConfirmationPopupConfirmationResult GetConfirmationResult ();
}
