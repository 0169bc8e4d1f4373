/*
 * Adapts IBookEngineClient to six optional delegates, one for each callback. Each delegate is
 * invoked only when it is non-null, so an unset delegate quietly drops that event. The constructor
 * sets all six, and they stay public so they can be replaced later. IosBookLauncher passes its own
 * onCanDisplay as the display delegate, so an engine's OnLaunched call stops the launch timeout
 * before the event reaches the caller.
 */
using UnityEngine;
using System.Collections.Generic;

public class IosStoreBookEngineClient : IBookEngineClient {
	public delegate void OnCanAttachCallbackDelegate();
	public delegate void OnCanDisplayCallbackDelegate();
	public delegate void OnCanExitCallbackDelegate(string reason);
	public delegate void OnEngineIsActiveCallbackDelegate(bool bookEngineActive);
	public delegate void OnUserActivityCallbackDelegate();
	public delegate void OnAnalyticsEventCallbackDelegate(string eventName, Dictionary<string, string> detail);

	public OnCanAttachCallbackDelegate onCanAttachCallbackDelegate;
	public OnCanDisplayCallbackDelegate onCanDisplayCallbackDelegate;
	public OnCanExitCallbackDelegate onCanExitCallbackDelegate;
	public OnEngineIsActiveCallbackDelegate onEngineIsActiveCallbackDelegate;
	public OnUserActivityCallbackDelegate onUserActivityCallbackDelegate;
	public OnAnalyticsEventCallbackDelegate onAnalyticsEventCallbackDelegate;

	public IosStoreBookEngineClient(OnCanAttachCallbackDelegate onCanAttachCallbackDelegate,
	                                OnCanDisplayCallbackDelegate onCanDisplayCallbackDelegate,
	                                OnCanExitCallbackDelegate onCanExitCallbackDelegate,
	                                OnEngineIsActiveCallbackDelegate onEngineIsActiveCallbackDelegate,
	                                OnUserActivityCallbackDelegate onUserActivityCallbackDelegate,
	                                OnAnalyticsEventCallbackDelegate onAnalyticsEventCallbackDelegate)
	{
		this.onCanAttachCallbackDelegate = onCanAttachCallbackDelegate;
		this.onCanDisplayCallbackDelegate = onCanDisplayCallbackDelegate;
		this.onCanExitCallbackDelegate = onCanExitCallbackDelegate;
		this.onEngineIsActiveCallbackDelegate = onEngineIsActiveCallbackDelegate;
		this.onUserActivityCallbackDelegate = onUserActivityCallbackDelegate;
		this.onAnalyticsEventCallbackDelegate = onAnalyticsEventCallbackDelegate;
	}
	
	public void OnCanAttach()
	{
		if (onCanAttachCallbackDelegate != null)
		{
			onCanAttachCallbackDelegate.Invoke();
		}
	}

	/// <summary>
	/// Launch is reported to the display delegate; there is no separate delegate for launch.
	/// </summary>
	public void OnLaunched()
	{
		if (onCanDisplayCallbackDelegate != null)
		{
			onCanDisplayCallbackDelegate.Invoke();
		}
	}
	
	/// <summary>
	/// Exit maps to the can-exit delegate, and the engine's reason string is passed on unchanged.
	/// </summary>
	public void OnExit(string reason)
	{
		if (onCanExitCallbackDelegate != null)
		{
			onCanExitCallbackDelegate.Invoke(reason);
		}
	}
	
	public void OnBookEngineActiveChanged(bool bookEngineActive)
	{
		if (onEngineIsActiveCallbackDelegate != null)
		{
			onEngineIsActiveCallbackDelegate.Invoke(bookEngineActive);
		}
	}
	
	public void OnUserActivity()
	{
		if (onUserActivityCallbackDelegate != null)
		{
			onUserActivityCallbackDelegate.Invoke();
		}
	}

	/// <summary>
	/// The detail dictionary is passed on as the same reference, with no copy and no added keys.
	/// </summary>
	public void AddAnalyticsEvent(string eventName, Dictionary<string, string> detail)
	{
		if (onAnalyticsEventCallbackDelegate != null)
		{
			onAnalyticsEventCallbackDelegate.Invoke(eventName, detail);
		}
	}
}
