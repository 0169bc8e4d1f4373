/*
 * Disposable message popup exposing its Unity coroutine plus an exception check.
 */
using System;
using UnityEngine;

public interface IMessagePopup : IDisposable
{
	Coroutine UnityCoroutine
	{
		get;
	}

	void CheckForException ();
}
