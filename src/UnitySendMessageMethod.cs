/*
 * Connects native code to the reader's C# managers. Most public methods take one JSON string, map
 * it with LitJson to a parameter object, and fetch the reply callback named by resultCallbackId.
 * They answer through that callback with a JSON NativeInteropCallbackResult: s is 1 on success, or
 * 0 with a translated exception in v. Start caches the manager objects from the ReaderMain
 * component, and most handlers read them, so they depend on Start having run. Long operations run
 * as ImprovedCoroutines and reply once their inner coroutine ends. Change notifications keep their
 * native callback in callbackCollection until the matching unregister disposes it, while
 * single-slot hooks are written straight into their manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

/// <summary>
/// A MonoBehaviour, so Unity calls Awake and Start on it. Its handlers answer through native
/// callbacks, not return values, and long work is handed to the shared coroutineManager instead of
/// being run with this component's own StartCoroutine.
/// </summary>
public class UnitySendMessageMethod : MonoBehaviour {

	/// <summary>
	/// Assigned once in Start. The other cached managers are copied from its members at that
	/// moment, and later handlers reach further services through it, such as bookLauncher,
	/// purchaseManager and readerUiExceptionHandler.
	/// </summary>
	private ReaderMain				readerMain;
	/// <summary>
	/// Source of every value the getters send, of the setters' targets, and of
	/// readerDataChangedNotification, which all register and unregister methods talk to.
	/// </summary>
	private ReaderData				readerData;
	/// <summary>
	/// Holds the download start, stop and detach-complete delegate slots, and carries out download,
	/// stop, delete and update-all requests.
	/// </summary>
	private ReaderDownloadManager	readerDownloadManager;
	/// <summary>
	/// Used only by the four account enumerators: login, register, reset password and change
	/// password.
	/// </summary>
	private ReaderUserManager		readerUserManager;
	/// <summary>
	/// Runs every enumerator built here. The ImprovedCoroutine it returns exposes UnityCoroutine
	/// for yielding and CheckForException for surfacing failures after the wait.
	/// </summary>
	private CoroutineManager		coroutineManager;

	// ===============================================================================
	private Dictionary<string, ChangedNotificationCallback> callbackCollection = new Dictionary<string, ChangedNotificationCallback>();
	/// <summary>
	/// One entry of callbackCollection. It pairs the native callback that a change notification
	/// replies on with the delegate that was registered on readerDataChangedNotification. The
	/// delegate is stored as object so one dictionary can hold every notification kind. Each
	/// unregister method casts it back to the type its register twin used, so unregistering an id
	/// through the method of another kind throws InvalidCastException inside that method's try and
	/// leaves the entry in place.
	/// </summary>
	private class ChangedNotificationCallback {
		/// <summary>
		/// Owned by the entry. It is fetched at register time outside any using block, so it stays
		/// open until the matching unregister method disposes it.
		/// </summary>
		public NativeInteropCallbackManager.ICallback	nativeInteropCallback;
		/// <summary>
		/// The exact delegate instance handed to the notifier. Unregister passes this same instance
		/// back rather than building a new one.
		/// </summary>
		public object									notificationDelegate;
		/// <summary>
		/// Stores both references as given. Nothing here checks for null.
		/// </summary>
		public ChangedNotificationCallback(NativeInteropCallbackManager.ICallback	nativeInteropCallback,
										   object									notificationDelegate) {

			this.nativeInteropCallback	= nativeInteropCallback;
			this.notificationDelegate	= notificationDelegate;
		}
	}

	// ===============================================================================
	void Awake() {
		// Keeps this GameObject alive across scene loads, so callbackCollection and every delegate
		// installed into the managers keep working after a scene change.
		DontDestroyOnLoad(gameObject);
	}

	// ===============================================================================
	void Start() {
		// GameObject.Find returns null when no active object has this exact name. The next line
		// would then throw, and every cached field would stay null.
		GameObject	readerMainGameObject	= GameObject.Find("ReaderMain");

		// Requires a ReaderMain component on that object. The fields below copy its members at
		// Start time, so a later reassignment inside ReaderMain is not seen here.
		readerMain				= readerMainGameObject.GetComponent<ReaderMain>();
		readerData				= readerMain.readerData;
		readerDownloadManager	= readerMain.readerDownloadManager;
		readerUserManager		= readerMain.readerUserManager;
		coroutineManager		= readerMain.coroutineManager;
	}

	// ===============================================================================
	public void callUnityCallback(string message) {

		// The message names the reply callback, a Unity-side handler id and an argument, which is
		// passed through to the handler untouched.
		CallUnityCallbackParameter	para	= LitJson.JsonMapper.ToObject<CallUnityCallbackParameter>(message);

		// The reply callback is fetched outside the try. If this lookup fails there is no channel
		// to report on, so the exception leaves this method instead.
		using(NativeInteropCallbackManager.ICallback resultCallback	= NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			try {
				// Both the handler lookup and the call are in the try, so an unknown handler id
				// and an exception thrown by the handler are reported the same way.
				NativeInteropUnityCallbackManager.UnityCallbackFunc	unityCallback	= NativeInteropUnityCallbackManager.GetCallbackById(para.callbackId);
				// On success this method sends nothing itself; any reply has to come from the
				// handler through the resultCallback it receives. The using disposes
				// resultCallback as soon as this call returns or throws.
				unityCallback(para.callbackArg, resultCallback);
			} catch(System.Exception e) {
				// Built with the parameterless constructor and filled field by field. s = 0 marks
				// failure and v carries what NativeInteropExceptionTranslator made of the
				// exception.
				NativeInteropCallbackResult	result	= new NativeInteropCallbackResult();
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				// Runs only when the handler path threw. A handler that had already used
				// resultCallback and then threw causes a second call on the same callback.
				resultCallback.Call(LitJson.JsonMapper.ToJson(result));
			}
		}
	}

	// ===============================================================================
	public void	registerExceptionHandler(string message) {

		// Two callback ids arrive: one for the immediate reply and one that receives every later
		// exception report.
		registerExceptionHandlerParameter	para	= LitJson.JsonMapper.ToObject<registerExceptionHandlerParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			// Starts as success. The later steps check s == 1, so the first failure skips the
			// rest, and its translated exception becomes the reply.
			NativeInteropCallbackResult							result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback				exceptionCallback		= null;
			ReaderUiExceptionHandler.ExceptionCallbackDelegate	exceptionCallbackDelegate = null;

			try {
				// Not wrapped in using. This callback must outlive the method, because the
				// delegate below calls it whenever an exception is reported.
				exceptionCallback	= NativeInteropCallbackManager.GetCallbackById(para.exceptionCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Captures exceptionCallback. Each report is sent as an s = 1 reply whose v holds
				// the translated error and the whileStr text, so a successful reply here means "an
				// exception happened".
				exceptionCallbackDelegate = delegate(System.Exception e, string whileStr) {
					exceptionCallbackResult	result	= new exceptionCallbackResult();
					result.error				= NativeInteropExceptionTranslator.TranslateException(e);
					result.whileStr				= whileStr;
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, result);
					exceptionCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				// Replaces the single delegate slot on readerUiExceptionHandler. From now on only
				// this registration receives reports.
				readerMain.readerUiExceptionHandler.exceptionCallbackDelegate = exceptionCallbackDelegate;
			}

			// Sent in both cases: s = 1 with null v after installing the delegate, or s = 0 when
			// the exception callback id could not be resolved, in which case nothing is installed.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void registerAnalyticsCallback(string message) {

		// Same three steps as registerExceptionHandler, but the long-lived callback receives
		// analytics events from readerAnalytics.
		registerAnalyticsCallbackParameter	para	= LitJson.JsonMapper.ToObject<registerAnalyticsCallbackParameter>(message);

		// Only this reply callback is scoped to the call; analyticsCallback below is deliberately
		// left open.
		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		analyticsCallback		= null;
			ReaderAnalytics.AnalyticsCallbackDelegate	analyticsCallbackDelegate = null;

			try {
				// Kept open past this method for the same reason as the exception callback: the
				// delegate below uses it on every event.
				analyticsCallback	= NativeInteropCallbackManager.GetCallbackById(para.analyticsCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends eventName and the detail dictionary as they are. JsonMapper writes a
				// string-keyed Dictionary as a JSON object, so detail reaches the native side as
				// an object of string values.
				analyticsCallbackDelegate = delegate(string eventName, Dictionary<string, string> detail) {
					analyticsCallbackResult	result		= new analyticsCallbackResult();
					result.eventName					= eventName;
					result.detail						= detail;
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, result);
					analyticsCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				// Replaces readerAnalytics' single delegate slot, so the most recent registration
				// wins.
				readerMain.readerAnalytics.analyticsCallbackDelegate = analyticsCallbackDelegate;
			}

			// The registration reply carries null v; events arrive later on analyticsCallback
			// only.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerStartDownloadCallback(string message) {

		// Installs a native listener for download-transfer start events on readerDownloadManager.
		registerStartDownloadCallbackParameter	para	= LitJson.JsonMapper.ToObject<registerStartDownloadCallbackParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult									result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback						startDownloadCallback	= null;
			ReaderDownloadManager.BookDownloadTransferStartCallbackDelegate	startDownloadCallbackDelegate = null;

			try {
				// Like the other long-lived hooks, this callback is not disposed here; the
				// delegate captures it.
				startDownloadCallback	= NativeInteropCallbackManager.GetCallbackById(para.startDownloadCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards the event detail unchanged as v. Its JSON shape is whatever members
				// bookDownloadTransferStartCallbackResult exposes to JsonMapper.
				startDownloadCallbackDelegate = delegate(bookDownloadTransferStartCallbackResult eventDetail) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, eventDetail);
					startDownloadCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				// Single slot: a second registration replaces this delegate rather than adding to
				// it.
				readerDownloadManager.bookDownloadTransferStartCallbackDelegate = startDownloadCallbackDelegate;
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDownloadCompleteCallback(string message) {

		// Wires the native download-complete callback to readerDownloadManager's transfer-stop
		// delegate slot.
		registerDownloadCompleteCallbackParameter	para	= LitJson.JsonMapper.ToObject<registerDownloadCompleteCallbackParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult									result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback						downloadCompleteCallback	= null;
			ReaderDownloadManager.BookDownloadTransferStopCallbackDelegate	downloadCompleteCallbackDelegate = null;

			try {
				// Resolved before any delegate exists, so a bad id leaves the existing stop
				// delegate untouched.
				downloadCompleteCallback	= NativeInteropCallbackManager.GetCallbackById(para.downloadCompleteCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends each stop event's detail as v with s = 1.
				downloadCompleteCallbackDelegate = delegate(bookDownloadTransferStopCallbackResult eventDetail) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, eventDetail);
					downloadCompleteCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				// Overwrites any earlier stop delegate; only one native listener receives these
				// events.
				readerDownloadManager.bookDownloadTransferStopCallbackDelegate = downloadCompleteCallbackDelegate;
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	initializeReaderNativeStoreUiBackEnd(string message) {

		// Carries one callback id per popup kind, two optional purchase-manager ids, the reply id,
		// and the id that later receives the data-loaded result.
		InitializeReaderNativeStoreUiBackEndParameter	para	= LitJson.JsonMapper.ToObject<InitializeReaderNativeStoreUiBackEndParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			try {
				// Each of these four popup factories is built from a native callback id taken from
				// the message.
				IMessagePopupFactory				mpFactory	= new NativeInteropMessagePopupFactory(para.createMessagePopupCallbackId);
				IYesNoConfirmationPopupFactory		ycFactory	= new NativeInteropYesNoConfirmationPopupFactory(para.createYesNoConfirmationPopupCallbackId);
				IIndeterminateProgressPopupFactory	ipFactory	= new NativeInteropIndeterminateProgressPopupFactory(para.createIndeterminateProgressPopupCallbackId);
				IPurchaseConfirmationPopupFactory	pcpFactory	= new NativeInteropPurchaseConfirmationPopupFactory(para.createPurchaseConfirmationPopupCallbackId);
				// Unlike the others, this factory is built from readerData rather than a callback
				// id, so Start must already have filled readerData.
				ISubscriptionExpirationPopupFactory	spFactory	= new NativeInteropSubscriptionExpirationPopupFactory(readerData);
				// May be null. See initBackEndGetGooglePlayStoreInAppPurchaseManager for when.
				IGooglePlayStoreInAppPurchaseManager		iGPSIAPManager		= initBackEndGetGooglePlayStoreInAppPurchaseManager(para);

				// Initialize receives every factory first. The data-load wait below starts only
				// after Initialize has returned without throwing.
				readerMain.Initialize(mpFactory, ycFactory, ipFactory, pcpFactory, spFactory, iGPSIAPManager);

				// The data-loaded outcome goes to readerDataLoadedCallbackId, not to
				// resultCallback.
				waitForReaderDataToLoad(para.readerDataLoadedCallbackId).Detach();

				// Success is sent right after the wait has been started, before reader data has
				// loaded. The literal is the JSON of s = 1 with an empty object as v.
				resultCallback.Call("{\"s\":1,\"v\":{}}");
			} catch(System.Exception e) {
				// An exception from building a factory, from Initialize, or from starting the wait
				// lands here as one s = 0 reply.
				NativeInteropCallbackResult	result	= new NativeInteropCallbackResult();
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				resultCallback.Call(LitJson.JsonMapper.ToJson(result));
			}
		}
	}

	// ===============================================================================
	public IGooglePlayStoreInAppPurchaseManager initBackEndGetGooglePlayStoreInAppPurchaseManager(InitializeReaderNativeStoreUiBackEndParameter para) {

		// Both purchase-manager ids are nullable and both must be present. For example, a
		// perform-purchase id of 12 with no purchase-details id still returns null, and Initialize
		// then receives no store purchase manager.
		if(para.googlePlayStoreInAppPurchaseManagerPerformPurchaseCallbackId.HasValue == false) {
			return null;
		}

		if(para.googlePlayStoreInAppPurchaseManagerGetPurchaseDetailsCallbackId.HasValue == false) {
			return null;
		}

		// Reached only when both ids have values, so reading .Value cannot throw here.
		return new NativeInteropGooglePlayStoreInAppPurchaseManager(para.googlePlayStoreInAppPurchaseManagerPerformPurchaseCallbackId.Value,
																		  para.googlePlayStoreInAppPurchaseManagerGetPurchaseDetailsCallbackId.Value);
	}

	// ===============================================================================
	private ImprovedCoroutine waitForReaderDataToLoad(int readerDataLoadedCallbackId) {
		// Wraps the enumerator in an ImprovedCoroutine. An iterator body does not run until it is
		// first advanced, so even the callback lookup inside it happens then.
		return coroutineManager.StartImprovedCoroutine(waitForReaderDataToLoadEnumerator(readerDataLoadedCallbackId));
	}

	// ===============================================================================
	private IEnumerator waitForReaderDataToLoadEnumerator(int readerDataLoadedCallbackId) {
		// The using spans the yield below, so the data-loaded callback stays open for the whole
		// wait and is disposed right after its single reply.
		using(NativeInteropCallbackManager.ICallback readerDataLoadedCallback = NativeInteropCallbackManager.GetCallbackById(readerDataLoadedCallbackId)) {

			System.Exception	caughtException				= null;
			// Defaults to false and stays false if the existence check throws.
			bool				readerDataFileExists		= false;

			// C# forbids yield return inside a try that has a catch clause, so a failure is parked
			// in caughtException and the yield happens outside the try.
			try {
				// Sampled before the wait, so the reply reports whether the data file existed when
				// waiting began. A file that appears during the wait still leaves this flag false.
				readerDataFileExists	= readerData.isReaderDataFileExist();
			} catch(System.Exception e) {
				caughtException	= e;
			}

			if(caughtException == null) {
				// Skipped after a failed check, so an error is reported at once without waiting.
				// No CheckForException follows, so the outcome of this wait is not inspected here.
				yield return readerMain.waitForReaderDataToLoad();
			}

			NativeInteropCallbackResult	result	= new NativeInteropCallbackResult();
			if(caughtException == null) {
				result.s	= 1;
				// On success v carries only the file-existence flag.
				result.v	= new ReaderDataLoadedCallbackResult(readerDataFileExists);
			} else {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(caughtException);
			}

			// Exactly one reply per run: after the wait, or immediately when the existence check
			// failed.
			readerDataLoadedCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	waitForStartupCompletion(string message) {

		// Only onStartupCompletionCallbackId is read; there is no separate reply id for the
		// request itself.
		WaitForStartupCompletionParameter					para					= LitJson.JsonMapper.ToObject<WaitForStartupCompletionParameter>(message);
		// The startup wait coroutine is detached so that the call returns at once and replies
		// later on onStartupCompletionCallbackId.
		ImprovedCoroutine									waitForStartupCompletionCoroutine	= coroutineManager.StartImprovedCoroutine(waitForStartupCompletionEnumerator(para.onStartupCompletionCallbackId));
		waitForStartupCompletionCoroutine.Detach();
	}

	// ===============================================================================
	private IEnumerator waitForStartupCompletionEnumerator(int onStartupCompletionCallbackId) {
		// Fetched when the enumerator first runs and kept open across the yield until the single
		// reply below.
		using(NativeInteropCallbackManager.ICallback onStartupCompletionCallback = NativeInteropCallbackManager.GetCallbackById(onStartupCompletionCallbackId)) {

			System.Exception	caughtException			= null;
			// Stays null when starting the startup wait throws; the caughtException check keeps
			// the yield from touching it then.
			ImprovedCoroutine	waitForStartupCompletionCoroutine	= null;

			try {
				// Getting the startup coroutine can itself throw; that failure skips the wait and
				// goes straight to the reply.
				waitForStartupCompletionCoroutine	= readerMain.WaitForStartupCompletion();
			} catch(System.Exception e) {
				caughtException	= e;
			}

			if(caughtException == null) {
				// Waits on the Unity coroutine underneath. A failure inside it is only seen after
				// this point, through CheckForException.
				yield return waitForStartupCompletionCoroutine.UnityCoroutine;
				try {
					// Any exception raised here means the finished startup coroutine failed. It is
					// reported as s = 0 instead of success.
					waitForStartupCompletionCoroutine.CheckForException();
				} catch(System.Exception e) {
					caughtException	= e;
				}
			}

			NativeInteropCallbackResult	result	= new NativeInteropCallbackResult();
			if(caughtException == null) {
				result.s	= 1;
				// A fresh empty object rather than null, so a successful v serializes as an empty
				// JSON object, matching the literal used by initializeReaderNativeStoreUiBackEnd.
				result.v	= new object();
			} else {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(caughtException);
			}

			onStartupCompletionCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	factoryReset(string message) {

		// Parsing is deferred into the enumerator, so a malformed message throws when the
		// coroutine first runs, not in this call. Unlike waitForStartupCompletion, the returned
		// ImprovedCoroutine is not detached here.
		coroutineManager.StartImprovedCoroutine(factoryResetEnumerator(message));
	}

	// ===============================================================================
	private IEnumerator factoryResetEnumerator(string message) {

		// Runs on the coroutine's first step, because iterator bodies are deferred until the
		// coroutine manager advances them.
		factoryResetParameter	para	= LitJson.JsonMapper.ToObject<factoryResetParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			// Starts as success. The s == 1 checks below skip the wait when the reset could not
			// even be started.
			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// Only starts the reset; completion is awaited below.
				coroutine = readerMain.factoryReset();

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// coroutine is still null if the try above failed, but s is then 0 and this line
				// is not reached.
				yield return coroutine.UnityCoroutine;
				try {
					// Any exception raised here means the reset itself failed after starting; it
					// replaces the null v with the translated error.
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}
			// One reply after the reset has finished, or after it failed to start.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	readerDataReset(string message) {

		// Same two-phase pattern as factoryReset, but runs ReaderMain.ReaderDataReset.
		coroutineManager.StartImprovedCoroutine(readerDataResetEnumerator(message));
	}

	// ===============================================================================
	private IEnumerator readerDataResetEnumerator(string message) {

		// Parsed on the coroutine's first step, so a parse failure never reaches resultCallback:
		// the reply id is not known yet.
		readerDataResetParameter	para	= LitJson.JsonMapper.ToObject<readerDataResetParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// Starts the data reset; a throw here is reported without any waiting.
				coroutine = readerMain.ReaderDataReset();

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Yields to the reset coroutine. The using keeps resultCallback open across this
				// wait.
				yield return coroutine.UnityCoroutine;
				try {
					// Turns a failure recorded by the finished reset into s = 0.
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}
			// v stays null on success; the caller only learns that the reset finished.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	loginUser(string message) {

		// The four account operations share one shape: parse inside the enumerator, start a
		// readerUserManager coroutine, wait on it, then reply once.
		coroutineManager.StartImprovedCoroutine(loginUserEnumerator(message));
	}

	// ===============================================================================
	private IEnumerator loginUserEnumerator(string message) {

		// Read on the first coroutine step; emailAddress and password come from this object.
		loginUserParameter	para	= LitJson.JsonMapper.ToObject<loginUserParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// Email address and password are passed exactly as parsed. Nothing here checks
				// them, so an empty or missing value reaches loginUser unchanged.
				coroutine = readerUserManager.loginUser(
					para.emailAddress,
					para.password);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// The login call's own coroutine does the work; this enumerator only waits on it.
				yield return coroutine.UnityCoroutine;
				try {
					// A failed login surfaces here as an exception, and it becomes the s = 0
					// reply.
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}
			// v stays null on success; no user data is returned, though getUserInfo can read it
			// afterwards.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerUser(string message) {

		// Runs the registration request as a coroutine, like loginUser.
		coroutineManager.StartImprovedCoroutine(registerUserEnumerator(message));
	}

	// ===============================================================================
	private IEnumerator registerUserEnumerator(string message) {

		registerUserParameter	para	= LitJson.JsonMapper.ToObject<registerUserParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// Registration takes the same two fields as login, in the same order.
				coroutine = readerUserManager.registerUser(
					para.emailAddress,
					para.password);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Waits for registration to complete before checking for a failure.
				yield return coroutine.UnityCoroutine;
				try {
					// Any exception raised here becomes s = 0 with the translated error.
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	resetPassword(string message) {

		// Runs the password-reset request as a coroutine.
		coroutineManager.StartImprovedCoroutine(resetPasswordEnumerator(message));
	}

	// ===============================================================================
	private IEnumerator resetPasswordEnumerator(string message) {

		// Only emailAddress is read from this parameter object.
		resetPasswordParameter	para	= LitJson.JsonMapper.ToObject<resetPasswordParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// Only the email address is sent; no password is involved in a reset request.
				coroutine = readerUserManager.resetPassword(
					para.emailAddress);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Waits for the reset request before replying, so success means the request
				// completed.
				yield return coroutine.UnityCoroutine;
				try {
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	changePassword(string message) {

		// Runs the password change as a coroutine.
		coroutineManager.StartImprovedCoroutine(changePasswordEnumerator(message));
	}

	// ===============================================================================
	private IEnumerator changePasswordEnumerator(string message) {

		changePasswordParameter	para	= LitJson.JsonMapper.ToObject<changePasswordParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// The original password is passed first and the new one second. Neither is
				// validated here.
				coroutine = readerUserManager.changePassword(
					para.originalPassword,
					para.newPassword);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// The reply waits for the change to finish, so a rejected original password
				// appears as an s = 0 reply rather than as success.
				yield return coroutine.UnityCoroutine;
				try {
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	downloadBookRevision(string message) {

		// The reply only says whether downloadBookRevision returned without throwing. Transfer
		// start, stop and progress events come later through the callbacks registered elsewhere in
		// this class.
		downloadBookRevisionParameter	para	= LitJson.JsonMapper.ToObject<downloadBookRevisionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			try {
				// bookId and type together identify what to download; both are passed as parsed.
				readerDownloadManager.downloadBookRevision(para.bookId, para.type);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	stopDownloadBookRevision(string message) {

		// Reuses downloadBookRevisionParameter, so download, stop and delete all read the same
		// bookId and type fields.
		downloadBookRevisionParameter	para	= LitJson.JsonMapper.ToObject<downloadBookRevisionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			try {
				// The reply reflects only this call, not whether a transfer was actually running.
				readerDownloadManager.stopDownloadBookRevision(para.bookId, para.type);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	deleteDownloadBookRevision(string message) {

		// Same parameter type again; only the manager method differs.
		downloadBookRevisionParameter	para	= LitJson.JsonMapper.ToObject<downloadBookRevisionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			try {
				// Deletes the downloaded revision for bookId and type. An exception from the
				// manager is sent back as s = 0.
				readerDownloadManager.deleteDownloadBookRevision(para.bookId, para.type);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDetachDownloadCompleteNotification(string message) {

		// Single-slot hook like the download callbacks. It is stored on readerDownloadManager
		// rather than in callbackCollection, so a later registration replaces it.
		registerDetachDownloadCompleteNotificationParameter	para	= LitJson.JsonMapper.ToObject<registerDetachDownloadCompleteNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult	result	= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback		= null;
			ReaderDownloadManager.DetachDownloadCompleteNotificationCallbackDelegate	notificationCallbackDelegate = null;

			try {
				// Left open beyond this method because the delegate below captures it.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Takes no arguments. Each event sends s = 1 with null v, so only the arrival of
				// the call carries meaning.
				notificationCallbackDelegate = delegate() {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, null);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				// Replaces any earlier detach-complete delegate.
				readerDownloadManager.detachDownloadCompleteNotificationCallbackDelegate = notificationCallbackDelegate;
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	updateAllBookRevision(string message) {

		// The message is parsed only for its reply id.
		updateAllBookRevisionParameter	para	= LitJson.JsonMapper.ToObject<updateAllBookRevisionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			try {
				// The reply reflects only whether updateAllBook threw, not how many books were
				// updated.
				readerDownloadManager.updateAllBook();

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	startBookRevision(string message) {

		// Needs three native callbacks: the immediate reply, one fired when the book has launched,
		// and one fired on exit with a reason string.
		startBookRevisionParameter	para	= LitJson.JsonMapper.ToObject<startBookRevisionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			// Each of the gated steps below runs only while s is still 1, so the first failing
			// lookup or startBook call decides the reply.
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			NativeInteropCallbackManager.ICallback	onLaunchedCallback	= null;
			NativeInteropCallbackManager.ICallback	onExitCallback		= null;
			BookLauncher.OnLaunchedCallbackDelegate	onLaunchedCallbackDelegate	= null;
			BookLauncher.OnExitCallbackDelegate		onExitCallbackDelegate		= null;

			if(result.s == 1) {
				try {
					// A bad launched-callback id stops everything: no delegates are built and
					// startBook is not called.
					onLaunchedCallback	= NativeInteropCallbackManager.GetCallbackById(para.onLaunchedCallbackId);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				// Built only after onLaunchedCallback resolved, so the delegate never captures a
				// null callback.
				onLaunchedCallbackDelegate = delegate() {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, null);
					onLaunchedCallback.Call(LitJson.JsonMapper.ToJson(response));
				};

				try {
					// Resolved only after the launched callback succeeded; a failure here still
					// prevents startBook.
					onExitCallback	= NativeInteropCallbackManager.GetCallbackById(para.onExitCallbackId);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				// Sends the exit reason string as v with s = 1.
				onExitCallbackDelegate = delegate(string reason) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, reason);
					onExitCallback.Call(LitJson.JsonMapper.ToJson(response));
				};

				try {
					// Both delegates are handed to bookLauncher together. Neither native callback
					// is in a using block, so both stay open after this method returns.
					readerMain.bookLauncher.startBook(para.bookId, para.type, onLaunchedCallbackDelegate, onExitCallbackDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			// The reply covers only the start request; launch and exit arrive later on their own
			// callbacks.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getDisplayShortProductListCollection(string message) {

		// The collection getters have no try; each sends the current readerData collection as s =
		// 1.
		getDisplayCollectionParameter	para	= LitJson.JsonMapper.ToObject<getDisplayCollectionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Sent as it stands at this call. Later changes arrive only through
			// registerDisplayShortProductListCollectionChangedNotification.
			result.v = readerData.displayShortProductListCollection;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getDisplayLongProductListCollection(string message) {

		// Same pattern as the short-list getter, reading the long product list collection.
		getDisplayCollectionParameter	para	= LitJson.JsonMapper.ToObject<getDisplayCollectionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// A snapshot at call time; registerDisplayLongProductListCollectionChangedNotification
			// delivers updates.
			result.v = readerData.displayLongProductListCollection;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getDisplayLibraryListCollection(string message) {

		// Returns the library list display collection.
		getDisplayCollectionParameter	para	= LitJson.JsonMapper.ToObject<getDisplayCollectionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Serialized by JsonMapper when Call is made, so its shape is whatever readerData
			// holds at that moment.
			result.v = readerData.displayLibraryListCollection;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getDisplayMarketingSlotCollection(string message) {

		// Returns the marketing slot display collection.
		getDisplayCollectionParameter	para	= LitJson.JsonMapper.ToObject<getDisplayCollectionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Updates to this collection come through
			// registerDisplayMarketingSlotCollectionChangedNotification.
			result.v = readerData.displayMarketingSlotCollection;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getDisplayDownloadedBookCollection(string message) {

		// Returns the downloaded book display collection.
		getDisplayCollectionParameter	para	= LitJson.JsonMapper.ToObject<getDisplayCollectionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Reflects downloads finished so far; later completions arrive through the
			// downloaded-book change notification.
			result.v = readerData.displayDownloadedBookCollection;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getDisplayUpdateBookCollection(string message) {

		// Returns the update book display collection.
		getDisplayCollectionParameter	para	= LitJson.JsonMapper.ToObject<getDisplayCollectionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Sent as is; registerDisplayUpdateBookCollectionChangedNotification delivers later
			// changes.
			result.v = readerData.displayUpdateBookCollection;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getProductListById(string message) {

		// The by-id getters index a readerData collection with the parsed id inside a try. A
		// missing id becomes an s = 0 reply carrying whatever exception the collection's indexer
		// throws.
		getProductListByIdParameter	para	= LitJson.JsonMapper.ToObject<getProductListByIdParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			try {
				// The whole product list object for productListId is placed in v and serialized by
				// JsonMapper.
				result.v = readerData.productListCollection[para.productListId];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getLibraryListById(string message) {

		// Same lookup pattern for library lists.
		getLibraryListByIdParameter	para	= LitJson.JsonMapper.ToObject<getLibraryListByIdParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			try {
				// Indexed by libraryListId; failure yields s = 0 with the translated exception.
				result.v = readerData.libraryListCollection[para.libraryListId];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getProductById(string message) {

		// Same lookup pattern for single products.
		getProductByIdParameter	para	= LitJson.JsonMapper.ToObject<getProductByIdParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);

			try {
				// The product record for productId; the same collection is used by the purchase
				// enumerators below.
				result.v	= readerData.productCollection[para.productId];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getBookById(string message) {

		// Same lookup pattern for books.
		getBookByIdParameter	para	= LitJson.JsonMapper.ToObject<getBookByIdParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);

			try {
				// Indexed by bookId, the same id used by downloadBookRevision and
				// startBookRevision.
				result.v	= readerData.bookCollection[para.bookId];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getMarketingSlotById(string message) {

		// Same lookup pattern for marketing slots.
		getMarketingSlotByIdParameter	para	= LitJson.JsonMapper.ToObject<getMarketingSlotByIdParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);

			try {
				// Indexed by marketingSlotId; failure yields s = 0.
				result.v	= readerData.marketingSlotCollection[para.marketingSlotId];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	//===============================================================================
	public void	getPurchaseById(string message) {

		// Same lookup pattern for purchases, but the result starts from the parameterless
		// constructor.
		getPurchaseByIdParameter	para	= LitJson.JsonMapper.ToObject<getPurchaseByIdParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult();

			try {
				// s is set before the lookup. If the lookup throws, the catch overwrites s with 0,
				// so this order does not change the reply.
				result.s	= 1;
				result.v	= readerData.purchaseCollection[para.purchaseId];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	//===============================================================================
	public void	getPurchasableBookListSubscriptionProduct(string message) {

		// Returns the purchasable subscription product for book lists. No id is read besides the
		// reply id.
		getPurchasableBookListSubscriptionProductParameter	para	= LitJson.JsonMapper.ToObject<getPurchasableBookListSubscriptionProductParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult();

			try {
				result.s	= 1;
				// A property read inside a try, so a getter that throws is reported as s = 0
				// instead of escaping.
				result.v	= readerData.purchasableBookListSubscriptionProduct;

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	//===============================================================================
	public void	getCurrentSubscriptionOwnership(string message) {

		// Returns the current subscription ownership; the change notification for it is registered
		// below.
		getCurrentSubscriptionOwnershipParameter	para	= LitJson.JsonMapper.ToObject<getCurrentSubscriptionOwnershipParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			try {
				// Read inside a try like the by-id getters, so a failing getter becomes s = 0.
				result.v	= readerData.currentSubscriptionOwnership;

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void getUserInfo(string message) {
		// Builds a userInfoResult from readerData.user; there is no try around these reads.
		getUserInfoParameter	para	= LitJson.JsonMapper.ToObject<getUserInfoParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			// The same result type is sent by registerUserInfoChangedNotification's delegate, so
			// both replies share their fields.
			userInfoResult						resultData		= new userInfoResult();

			resultData.userId		= readerData.user.userId;
			// The userName field is filled from the user's email address.
			resultData.userName		= readerData.user.userEmailAddress;
			resultData.sessionId	= readerData.user.sessionId;
			result.v				= resultData;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDisplayShortProductListCollectionChangedNotification(string message) {

		// Change-notification registration is a three-step chain. It resolves the long-lived
		// callback, registers a forwarding delegate on readerDataChangedNotification, then stores
		// the pair under notificationCallbackId's string form. Each step runs only if the previous
		// one left s at 1.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			// Not in a using block. Ownership passes to callbackCollection, and the matching
			// unregister method disposes it.
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.DisplayCollectionCallbackDelegate
														notificationDelegate	= null;

			try {
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards each new list of strings as v with s = 1 whenever the notifier calls
				// it.
				notificationDelegate = delegate(List<string> displayShortProductListCollection) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, displayShortProductListCollection);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Only a delegate accepted by the notifier is stored below; if this throws,
					// callbackCollection is not touched.
					readerData.readerDataChangedNotification.registerDisplayShortProductListCollectionChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Dictionary indexer assignment adds or overwrites, so registering twice with
					// the same id replaces the stored pair. For example, id 42 is stored under the
					// key "42".
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			// s = 1 means all three steps succeeded; notifications arrive later on
			// notificationCallback, not on this reply callback.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterDisplayShortProductListCollectionChangedNotification(string message) {

		// Undoes the register method above. The same notificationCallbackId must be sent, since it
		// is the only key into callbackCollection.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// The Dictionary indexer throws KeyNotFoundException for an id that was never
				// registered or was already removed, and that becomes the s = 0 reply.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// The cast back to DisplayCollectionCallbackDelegate throws
					// InvalidCastException if this id was stored by a register method of another
					// kind; the try reports that and keeps the entry.
					readerData.readerDataChangedNotification.unregisterDisplayShortProductListCollectionChangedNotification(
						(ReaderDataChangedNotification.DisplayCollectionCallbackDelegate)callback.notificationDelegate);
					// Removed only after the notifier unregister returned, so a failure above
					// leaves the entry available for another attempt.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed last, after the delegate that calls it has been handed back to the
					// notifier and dropped from the dictionary.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDisplayLongProductListCollectionChangedNotification(string message) {

		// Same chain as the short-list registration, for the long product list display collection.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.DisplayCollectionCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved first; a failure here means no delegate is built or registered.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the updated long list as v each time the notifier fires.
				notificationDelegate = delegate(List<string> displayLongProductListCollection) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, displayLongProductListCollection);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registration on the notifier precedes storage, so a rejected delegate is
					// never stored.
					readerData.readerDataChangedNotification.registerDisplayLongProductListCollectionChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Keyed by the notification id's string form; an existing entry with that key
					// is replaced.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterDisplayLongProductListCollectionChangedNotification(string message) {

		// Unregisters the long-list notification stored under notificationCallbackId.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback	callback		= null;

			try {
				// An unknown id throws here and is reported as s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Casts the stored object back to the delegate type the long-list register
					// method used.
					readerData.readerDataChangedNotification.unregisterDisplayLongProductListCollectionChangedNotification(
						(ReaderDataChangedNotification.DisplayCollectionCallbackDelegate)callback.notificationDelegate);
					// Removal happens only after the notifier step succeeded.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Releases the native callback once it is no longer stored or registered.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDisplayLibraryListCollectionChangedNotification(string message) {

		// Same chain for the library list display collection.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.DisplayCollectionCallbackDelegate
														notificationDelegate	= null;

			try {
				// A failing lookup stops the chain before any delegate exists.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards the new library list display collection as v.
				notificationDelegate = delegate(List<string> displayLibraryListCollection) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, displayLibraryListCollection);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Hands the delegate to the notifier; a throw here leaves callbackCollection
					// unchanged.
					readerData.readerDataChangedNotification.registerDisplayLibraryListCollectionChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stores the pair so unregisterDisplayLibraryListCollectionChangedNotification
					// can find and release it.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterDisplayLibraryListCollectionChangedNotification(string message) {

		// Reverses the library list registration for the given notificationCallbackId.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback	callback		= null;

			try {
				// Missing keys throw KeyNotFoundException, reported as s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// The stored delegate is cast to DisplayCollectionCallbackDelegate before
					// being passed back.
					readerData.readerDataChangedNotification.unregisterDisplayLibraryListCollectionChangedNotification(
						(ReaderDataChangedNotification.DisplayCollectionCallbackDelegate)callback.notificationDelegate);
					// Only after a successful notifier call is the entry dropped.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposal comes after removal, so the entry never points at a disposed
					// callback.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDisplayMarketingSlotCollectionChangedNotification(string message) {

		// Same chain for the marketing slot display collection.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.DisplayCollectionCallbackDelegate
														notificationDelegate	= null;

			try {
				// The long-lived callback is resolved first.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards the new marketing slot display list as v.
				notificationDelegate = delegate(List<string> displayMarketingSlotCollection) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, displayMarketingSlotCollection);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered with the notifier before being stored.
					readerData.readerDataChangedNotification.registerDisplayMarketingSlotCollectionChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Overwrites any earlier entry under the same id.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterDisplayMarketingSlotCollectionChangedNotification(string message) {

		// Reverses the marketing slot display registration.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;
			try {
				// Throws for an id not in callbackCollection, which becomes the s = 0 reply.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes back the same delegate instance that was registered.
					readerData.readerDataChangedNotification.unregisterDisplayMarketingSlotCollectionChangedNotification(
						(ReaderDataChangedNotification.DisplayCollectionCallbackDelegate)callback.notificationDelegate);
					// Dropped from the dictionary only after the notifier call returned.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// The native callback is released last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDisplayDownloadedBookCollectionChangedNotification(string message) {

		// Same chain for the downloaded book display collection.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.DisplayCollectionCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved before the delegate is built so the delegate never captures null.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards the updated downloaded-book list as v.
				notificationDelegate = delegate(List<string> downloadedBookList) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, downloadedBookList);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// A throw from the notifier prevents the pair from being stored.
					readerData.readerDataChangedNotification.registerDisplayDownloadedBookCollectionChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored under the notification id's string form.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterDisplayDownloadedBookCollectionChangedNotification(string message) {

		// Reverses the downloaded book display registration.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;
			try {
				// Missing id becomes s = 0 through the catch.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// The cast must match the register method; a mismatch throws inside this try.
					readerData.readerDataChangedNotification.unregisterDisplayDownloadedBookCollectionChangedNotification(
						(ReaderDataChangedNotification.DisplayCollectionCallbackDelegate)callback.notificationDelegate);
					// Removal follows a successful unregister.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// The callback is disposed only on the success path; on failure it stays in
					// the dictionary.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerDisplayUpdateBookCollectionChangedNotification(string message) {

		// Same chain for the update book display collection.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.DisplayCollectionCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved first; failure skips the remaining steps.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards the new update-book list as v.
				notificationDelegate = delegate(List<string> updateBookList) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, updateBookList);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered on the notifier before storage.
					readerData.readerDataChangedNotification.registerDisplayUpdateBookCollectionChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// An existing entry with the same key is replaced.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterDisplayUpdateBookCollectionChangedNotification(string message) {

		// Reverses the update book display registration.
		displayCollectionChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<displayCollectionChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Unknown ids are reported as s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// The delegate is cast back and passed to the notifier's unregister.
					readerData.readerDataChangedNotification.unregisterDisplayUpdateBookCollectionChangedNotification(
						(ReaderDataChangedNotification.DisplayCollectionCallbackDelegate)callback.notificationDelegate);
					// Removal follows the notifier step.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed after removal.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerProductListChangedNotification(string message) {

		// Keyed notifications also pass an item id to the notifier. Unregister must send the same
		// productListId as register, because it is passed again together with the delegate.
		productListChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<productListChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.ProductListCallbackDelegate
														notificationDelegate	= null;

			try {
				// The long-lived callback for product list changes.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the whole changed product list object as v.
				notificationDelegate = delegate(RDProductList productList) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, productList);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered for this productListId only; changes to other lists do not call
					// this delegate through this registration.
					readerData.readerDataChangedNotification.registerProductListChangedNotification(para.productListId, notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// The dictionary key is the notification id alone, not combined with
					// productListId.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterProductListChangedNotification(string message) {

		// Reverses a product list registration; productListId and notificationCallbackId must both
		// match what was registered.
		productListChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<productListChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Looked up by notification id only; productListId is used in the next step.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes productListId with the delegate, cast back to
					// ProductListCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterProductListChangedNotification(
						para.productListId,
						(ReaderDataChangedNotification.ProductListCallbackDelegate)callback.notificationDelegate);
					// Dropped from the dictionary after the notifier call returned.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// The native callback is released last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerLibraryListChangedNotification(string message) {

		// Same keyed chain for library lists, using libraryListId.
		libraryListChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<libraryListChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.LibraryListCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved before the delegate is built.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the changed library list object as v.
				notificationDelegate = delegate(RDLibraryList libraryList) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, libraryList);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered for this libraryListId; unregister must send the same id.
					readerData.readerDataChangedNotification.registerLibraryListChangedNotification(para.libraryListId, notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored under the notification id's string form.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterLibraryListChangedNotification(string message) {

		// Reverses a library list registration.
		libraryListChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<libraryListChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Unknown ids throw and become s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes libraryListId and the delegate cast back to
					// LibraryListCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterLibraryListChangedNotification(
						para.libraryListId,
						(ReaderDataChangedNotification.LibraryListCallbackDelegate)callback.notificationDelegate);
					// Removal follows success of the notifier call.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed after removal.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerProductChangedNotification(string message) {

		// Same keyed chain for single products, using productId.
		productChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<productChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.ProductCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved first; failure ends the chain.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the changed product as v.
				notificationDelegate = delegate(RDProduct product) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, product);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered for this productId only.
					readerData.readerDataChangedNotification.registerProductChangedNotification(para.productId, notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// The pair is stored for the unregister method.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterProductChangedNotification(string message) {

		// Reverses a product registration; productId must match the one registered.
		productChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<productChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Lookup by notification id.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes productId with the delegate cast back to ProductCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterProductChangedNotification(
						para.productId,
						(ReaderDataChangedNotification.ProductCallbackDelegate)callback.notificationDelegate);
					// Removed after the notifier accepted the unregister.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// The native callback is disposed last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerBookChangedNotification(string message) {

		// Same keyed chain for books, using bookId.
		bookChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<bookChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.BookCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved before any delegate exists.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the changed book as v.
				notificationDelegate = delegate(RDBook book) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, book);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered for this bookId only.
					readerData.readerDataChangedNotification.registerBookChangedNotification(para.bookId, notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored under the notification id's string form.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterBookChangedNotification(string message) {

		// Reverses a book registration; bookId must match.
		bookChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<bookChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Missing ids become s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes bookId with the delegate cast back to BookCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterBookChangedNotification(
						para.bookId,
						(ReaderDataChangedNotification.BookCallbackDelegate)callback.notificationDelegate);
					// Removal follows a successful unregister.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed after removal.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerBookRevisionDownloadProgressChangedNotification(string message) {

		// Same keyed chain for download progress, keyed by revisionId rather than bookId.
		bookRevisionDownloadProgressChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<bookRevisionDownloadProgressChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.BookRevisionDownloadProgressCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved first.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Each progress update sends the int as v; for example, a call with 40 sends s = 1
				// and v = 40.
				notificationDelegate = delegate(int progress) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, progress);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered for this revisionId; unregister must pass the same revisionId.
					readerData.readerDataChangedNotification.registerBookRevisionDownloadProgressChangedNotification(para.revisionId, notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored for later release.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterBookRevisionDownloadProgressChangedNotification(string message) {

		// Reverses a download progress registration.
		bookRevisionDownloadProgressChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<bookRevisionDownloadProgressChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Lookup by notification id; unknown ids give s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes revisionId with the delegate cast back to
					// BookRevisionDownloadProgressCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterBookRevisionDownloadProgressChangedNotification(
						para.revisionId,
						(ReaderDataChangedNotification.BookRevisionDownloadProgressCallbackDelegate)callback.notificationDelegate);
					// Removed after the notifier call succeeded.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// The native callback is released last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerMarketingSlotChangedNotification(string message) {

		// Same keyed chain for marketing slots, using marketingSlotId.
		marketingSlotChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<marketingSlotChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.MarketingSlotCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved before any delegate is built.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the changed marketing slot as v.
				notificationDelegate = delegate(RDMarketingSlot marketingSlot) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, marketingSlot);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered for this marketingSlotId only.
					readerData.readerDataChangedNotification.registerMarketingSlotChangedNotification(para.marketingSlotId, notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored under the notification id's string form.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterMarketingSlotChangedNotification(string message) {

		// Reverses a marketing slot registration.
		marketingSlotChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<marketingSlotChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Missing ids become s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Passes marketingSlotId with the delegate cast back to
					// MarketingSlotCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterMarketingSlotChangedNotification(
						para.marketingSlotId,
						(ReaderDataChangedNotification.MarketingSlotCallbackDelegate)callback.notificationDelegate);
					// Removal follows a successful notifier call.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed after removal.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerCurrentSubscriptionOwnershipChangedNotification(string message) {

		// Unkeyed chain for subscription ownership; no item id is passed to the notifier.
		currentSubscriptionOwnershipChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<currentSubscriptionOwnershipChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.OwnershipCallbackDelegate
														notificationDelegate	= null;

			try {
				// The long-lived callback for ownership changes.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the new ownership record as v, matching what
				// getCurrentSubscriptionOwnership returns.
				notificationDelegate = delegate(RDOwnership ownership) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, ownership);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered without an id, so this delegate hears every ownership change.
					readerData.readerDataChangedNotification.registerCurrentSubscriptionOwnershipChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored so the unregister method can find it.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterCurrentSubscriptionOwnershipChangedNotification(string message) {

		// Reverses the ownership registration.
		currentSubscriptionOwnershipChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<currentSubscriptionOwnershipChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Unknown ids throw and are reported as s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// The stored delegate is cast back to OwnershipCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterCurrentSubscriptionOwnershipChangedNotification(
						(ReaderDataChangedNotification.OwnershipCallbackDelegate)callback.notificationDelegate);
					// Removed after the notifier call succeeded.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// The native callback is disposed last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void registerUserInfoChangedNotification(string message) {
		// Unkeyed chain for user info changes.
		userInfoChangedNotificationParameter		para	= LitJson.JsonMapper.ToObject<userInfoChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.UserInfoCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved first; failure stops the chain.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Repackages the three strings into the same userInfoResult fields getUserInfo
				// sends.
				notificationDelegate = delegate(string userId, string userName, string sessionId) {
					userInfoResult	resultData		= new userInfoResult();

					resultData.userId		= userId;
					resultData.userName		= userName;
					resultData.sessionId	= sessionId;

					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, resultData);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered on the notifier before being stored.
					readerData.readerDataChangedNotification.registerUserInfoChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Replaces any earlier entry under the same id.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void unregisterUserInfoChangedNotification(string message) {
		// Reverses the user info registration.
		userInfoChangedNotificationParameter		para	= LitJson.JsonMapper.ToObject<userInfoChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Missing ids become s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Cast back to UserInfoCallbackDelegate before being passed to the notifier.
					readerData.readerDataChangedNotification.unregisterUserInfoChangedNotification(
						(ReaderDataChangedNotification.UserInfoCallbackDelegate)callback.notificationDelegate);
					// Removal follows the notifier step.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed after removal.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getUserSetting(string message) {
		// Reads the auto-update setting with no try.
		getUserSettingParameter	para	= LitJson.JsonMapper.ToObject<getUserSettingParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// The only user setting exposed here is ShouldAutoUpdate; setUserSetting writes the
			// same property.
			result.v = readerData.ShouldAutoUpdate;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerUserSettingChangedNotification(string message) {

		// Unkeyed chain for user setting changes.
		userSettingChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<userSettingChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.UserSettingCallbackDelegate
														notificationDelegate	= null;

			try {
				// The long-lived callback is resolved first.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the new ShouldAutoUpdate value as v.
				notificationDelegate = delegate(bool shouldAutoUpdate) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, shouldAutoUpdate);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// A throw here stops storage of the pair.
					readerData.readerDataChangedNotification.registerUserSettingChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored under the notification id's string form.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterUserSettingChangedNotification(string message) {

		// Reverses the user setting registration.
		userSettingChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<userSettingChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback	callback		= null;

			try {
				// Unknown ids give s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Cast back to UserSettingCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterUserSettingChangedNotification(
						(ReaderDataChangedNotification.UserSettingCallbackDelegate)callback.notificationDelegate);
					// Removed after the notifier call returned.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Released last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	setUserSetting(string message) {
		// Writes ShouldAutoUpdate; subscribers registered through
		// registerUserSettingChangedNotification are the ones watching this value.
		setUserSettingParameter	para	= LitJson.JsonMapper.ToObject<setUserSettingParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Written without a try, so the reply is s = 1 whenever this line returns.
			readerData.ShouldAutoUpdate = para.shouldAutoUpdate;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getServerDetailList(string message) {

		getServerDetailListParameter	para	= LitJson.JsonMapper.ToObject<getServerDetailListParameter>(message);
		// Built before the reply callback is fetched. If no entry matches, currentServerHost keeps
		// whatever value a new getServerDetailListResult holds.
		getServerDetailListResult		listResult = new getServerDetailListResult();

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// ToArray copies the list into a new array, so the reply holds the entries as of this
			// call.
			listResult.serverDetailList = readerData.serverDetailList.ToArray();
			for(int i=0; i<readerData.serverDetailList.Count; i++) {
				// Finds the first entry whose serverHost equals the current host. For example,
				// hosts [A, B, C] with current host B give currentServerHost = 1, and a later
				// duplicate B is ignored because of the break.
				if(readerData.serverHost == readerData.serverDetailList[i].serverHost) {
					listResult.currentServerHost = i;
					break;
				}
			}
			// Sends both the full list and the index of the current entry in one object.
			result.v = listResult;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	registerServerSettingChangedNotification(string message) {

		// Unkeyed chain for server setting changes.
		serverSettingChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<serverSettingChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.ServerSettingCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved first.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Forwards the int currentServerHost as v on each change.
				notificationDelegate = delegate(int currentServerHost) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, currentServerHost);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered before storage.
					readerData.readerDataChangedNotification.registerServerSettingChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored for later release.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterServerSettingChangedNotification(string message) {

		// Reverses the server setting registration.
		serverSettingChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<serverSettingChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback	callback		= null;

			try {
				// Unknown ids give s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Cast back to ServerSettingCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterServerSettingChangedNotification(
						(ReaderDataChangedNotification.ServerSettingCallbackDelegate)callback.notificationDelegate);
					// Removed after the notifier call succeeded.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	setServerHost(string message) {
		// Changing the host is followed by a full factory reset, so this runs as a coroutine like
		// factoryReset.
		coroutineManager.StartImprovedCoroutine(setServerHostEnumerator(message));
	}

	private IEnumerator	setServerHostEnumerator(string message) {

		// Parsed on the enumerator's first step, like the other reset enumerators.
		setServerHostParameter	para	= LitJson.JsonMapper.ToObject<setServerHostParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result		= new NativeInteropCallbackResult(1, null);
			ImprovedCoroutine					coroutine	= null;

			try {
				// A host equal to the current one is refused by throwing, which the catch turns
				// into s = 0. Neither setServerHost nor the reset runs in that case.
				if(readerData.serverHost != para.serverHost) {
					readerData.setServerHost(para.serverHost);
				}else {
					throw new Exception("Server host is already " + para.serverHost);
				}
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// The reset follows the host change. If starting it throws, the new host has
					// already been set but no reset is awaited.
					coroutine = readerMain.factoryReset();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				// Waits for the reset that follows the host change.
				yield return coroutine.UnityCoroutine;
				try {
					// A failure during the reset becomes s = 0, even though the host change above
					// already took place.
					coroutine.CheckForException();
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			// One reply after the host change and reset, or at the first failure.
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getShouldPlayIntroVideo(string message) {

		// Reads shouldPlayIntroVideo from readerData.
		getShouldPlayIntroVideoParameter	para	= LitJson.JsonMapper.ToObject<getShouldPlayIntroVideoParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// Sent with s = 1 and no try.
			result.v = readerData.shouldPlayIntroVideo;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	setShouldPlayIntroVideo(string message) {

		// Writes shouldPlayIntroVideo straight from the parsed message.
		setShouldPlayIntroVideoParameter	para	= LitJson.JsonMapper.ToObject<setShouldPlayIntroVideoParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			NativeInteropCallbackResult	result			= new NativeInteropCallbackResult(1, null);

			// No try, so the reply is s = 1 whenever the assignment returns.
			readerData.shouldPlayIntroVideo = para.shouldPlayIntroVideo;

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	initiatePurchase(string message) {

		// Parsed here rather than inside the enumerator, so a malformed message throws in this
		// call, before any coroutine exists.
		initiatePurchaseParameter	para	= LitJson.JsonMapper.ToObject<initiatePurchaseParameter>(message);
		// Only productId and the reply id are passed on; the enumerator never sees the JSON.
		ImprovedCoroutine			c		= coroutineManager.StartImprovedCoroutine(initiatePurchaseEnumerator(para.productId, para.resultCallbackId));
		c.Detach();
	}

	private IEnumerator	initiatePurchaseEnumerator(string productId, int resultCallbackId) {

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(resultCallbackId)) {

			Exception			caughtException		= null;
			ImprovedCoroutine	purchaseCoroutine	= null;
			try {
				// The product must already be in readerData.productCollection. A lookup failure
				// skips the purchase and is reported as s = 0.
				RDProduct			product				= readerData.productCollection[productId];

				// Only starts the purchase flow; the result is known after the yield below.
				purchaseCoroutine = readerMain.purchaseManager.InitiatePurchase(
					product,
					delegate() { return null; }
				);

			} catch(System.Exception e) {
				caughtException = e;
			}

			if(caughtException == null) {
				// The using keeps resultCallback open for the whole purchase flow.
				yield return purchaseCoroutine.UnityCoroutine;

				try {
					// Any exception raised here means the purchase flow failed; it is reported as
					// s = 0.
					purchaseCoroutine.CheckForException();
				} catch(System.Exception e) {
					caughtException = e;
				}
			}

			NativeInteropCallbackResult		result				= new NativeInteropCallbackResult();
			if(caughtException == null) {
				result.s	= 1;
				// Success carries an empty object, like waitForStartupCompletion.
				result.v	= new object();

			} else {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(caughtException);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	getSubscriptionManagementUrl(string message) {

		// Synchronous: the URL is fetched inside the try and sent in the same call.
		getSubscriptionManagementUrlParameter	para	= LitJson.JsonMapper.ToObject<getSubscriptionManagementUrlParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result				= new NativeInteropCallbackResult();

			try {
				// Uses productId and refreshUrl from the message. A throw from the API call
				// manager becomes s = 0.
				string              	url 				= readerData.ServerApiCallManager.GetSubscriptionManagementUrl(para.productId, para.refreshUrl);

				result.s	= 1;
				// The URL is wrapped in getSubscriptionManagementUrlResult rather than sent as a
				// bare string.
				result.v	= new getSubscriptionManagementUrlResult(url);

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	performGooglePlayStorePurchase(string message) {

		// Parsed eagerly like initiatePurchase; only productId and the reply id reach the
		// enumerator.
		performGooglePlayStorePurchaseParameter	para	= LitJson.JsonMapper.ToObject<performGooglePlayStorePurchaseParameter>(message);
		ImprovedCoroutine			c		= coroutineManager.StartImprovedCoroutine(performGooglePlayStorePurchaseEnumerator(para.productId, para.resultCallbackId));
		c.Detach();
	}

	private IEnumerator	performGooglePlayStorePurchaseEnumerator(string productId, int resultCallbackId) {

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(resultCallbackId)) {

			Exception			caughtException		= null;
			ImprovedCoroutine	purchaseCoroutine	= null;
			try {
				// Same productCollection lookup as initiatePurchase; a missing product stops
				// before the store purchase starts.
				RDProduct			product				= readerData.productCollection[productId];

				// Starts the store purchase for that product; completion is awaited below.
				purchaseCoroutine = readerMain.purchaseManager.PerformGooglePlayStorePurchase(
					product);

			} catch(System.Exception e) {
				caughtException = e;
			}

			if(caughtException == null) {
				// Waits for the store purchase flow to end.
				yield return purchaseCoroutine.UnityCoroutine;

				try {
					// A failure inside the store purchase surfaces here and becomes s = 0.
					purchaseCoroutine.CheckForException();
				} catch(System.Exception e) {
					caughtException = e;
				}
			}

			NativeInteropCallbackResult		result				= new NativeInteropCallbackResult();
			if(caughtException == null) {
				result.s	= 1;
				result.v	= new object();

			} else {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(caughtException);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	cancelGooglePlayStoreSubscription(string message) {

		// Parsed eagerly; the enumerator receives productId and the reply id.
		cancelGooglePlayStoreSubscriptionParameter	para	= LitJson.JsonMapper.ToObject<cancelGooglePlayStoreSubscriptionParameter>(message);
		ImprovedCoroutine			c		= coroutineManager.StartImprovedCoroutine(cancelGooglePlayStoreSubscriptionEnumerator(para.productId, para.resultCallbackId));
		c.Detach();
	}

	private IEnumerator	cancelGooglePlayStoreSubscriptionEnumerator(string productId, int resultCallbackId) {

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(resultCallbackId)) {

			Exception			caughtException		= null;
			ImprovedCoroutine	cancelSubscriptionCoroutine	= null;

			try {
				// The subscription to cancel is looked up by productId first.
				RDProduct			product				= readerData.productCollection[productId];

				// Starts the cancellation flow; the reply waits for it.
				cancelSubscriptionCoroutine = readerMain.purchaseManager.CancelGooglePlayStoreSubscription(
					product);

			} catch(System.Exception e) {
				caughtException = e;
			}

			if(caughtException == null) {
				// Waits for the cancellation flow to end.
				yield return cancelSubscriptionCoroutine.UnityCoroutine;

				try {
					// A failed cancellation becomes s = 0 with the translated exception.
					cancelSubscriptionCoroutine.CheckForException();
				} catch(System.Exception e) {
					caughtException = e;
				}
			}

			NativeInteropCallbackResult		result				= new NativeInteropCallbackResult();
			if(caughtException == null) {
				result.s	= 1;
				result.v	= new object();

			} else {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(caughtException);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	applyPromoCode(string message) {

		// Parsed eagerly; only promoCode and the reply id reach the enumerator.
		applyPromoCodeParameter	para	= LitJson.JsonMapper.ToObject<applyPromoCodeParameter>(message);
		ImprovedCoroutine	c		= coroutineManager.StartImprovedCoroutine(applyPromoCodeEnumerator(para.promoCode, para.resultCallbackId));
		c.Detach();
	}

	private IEnumerator applyPromoCodeEnumerator(string promoCode, int resultCallbackId) {

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(resultCallbackId)) {

			Exception			caughtException		= null;
			ImprovedCoroutine	innerCoroutine	= null;

			try {
				// The promo work runs as its own ImprovedCoroutine, so this enumerator can wait on
				// it and check a single exception covering both the API call and the data sync.
				innerCoroutine = coroutineManager.StartImprovedCoroutine(applyPromoCodeInnerEnumerator(promoCode));

			} catch(System.Exception e) {
				caughtException = e;
			}

			if(caughtException == null) {
				// Waits on the inner coroutine, which spans both the server call and the data
				// refresh.
				yield return innerCoroutine.UnityCoroutine;

				try {
					// A failure from any step of the inner enumerator is reported as s = 0.
					innerCoroutine.CheckForException();
				} catch(System.Exception e) {
					caughtException = e;
				}
			}

			NativeInteropCallbackResult		result				= new NativeInteropCallbackResult();
			if(caughtException == null) {
				result.s	= 1;
				result.v	= new object();

			} else {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(caughtException);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	private IEnumerator applyPromoCodeInnerEnumerator(string promoCode) {
		// Uppercased with the current culture before sending; for example, "spring10" becomes
		// "SPRING10". A null promoCode throws here, on the inner coroutine's first step.
		promoCode = promoCode.ToUpper();

		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiApplyPromoCodeReturnValue>	applyPromoCodeApiCallCoroutine	= readerData.ServerApiCallManager.ApplyPromoCode(promoCode);
		// Waits for the server call to finish before reading its result.
		yield return applyPromoCodeApiCallCoroutine.LaunchAsCoroutine();
		// The value is not used. If GetReturnValue throws, the enumerator ends here and the sync
		// below never starts.
		applyPromoCodeApiCallCoroutine.GetReturnValue();

		// The data sync starts only after the API call step completed without throwing.
		ImprovedCoroutine syncAndUpdateCoroutine = readerData.synchronizeAndUpdateData();
		yield return syncAndUpdateCoroutine.UnityCoroutine;
		// An exception here ends the inner enumerator; the outer enumerator checks innerCoroutine
		// after waiting on it.
		syncAndUpdateCoroutine.CheckForException();
	}

	//===============================================================================
	public void	getServerApiVersion(string message) {

		// Sends the server API version with no try around the read.
		getServerApiVersionParameter	para	= LitJson.JsonMapper.ToObject<getServerApiVersionParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			string version = readerData.ServerApiVersion;
			// Substring(1) keeps everything after the first character, whatever it is; for
			// example, "v1.4" is sent as "1.4".
			result.v = version.Substring(1); // remove "v"
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	//===============================================================================
	public void	getReadingLevelFilter(string message) {

		// Returns the current ReadingLevelFilter with no try.
		getReadingLevelFilterParameter	para	= LitJson.JsonMapper.ToObject<getReadingLevelFilterParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);

			// The value sent is the same one that registerReadingLevelFilterChangedNotification's
			// delegate receives on change.
			result.v = readerData.ReadingLevelFilter;
			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	//===============================================================================
	public void	setReadingLevelFilter(string message) {

		// Unlike setUserSetting, this setter runs inside a try.
		setReadingLevelFilterParameter	para	= LitJson.JsonMapper.ToObject<setReadingLevelFilterParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);

			try {
				// A value the ReadingLevelFilter setter rejects by throwing is reported as s = 0.
				readerData.ReadingLevelFilter	= para.readingLevelFilter;

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	//===============================================================================
	public void	registerReadingLevelFilterChangedNotification(string message) {

		// Unkeyed chain for reading level filter changes.
		readingLevelFilterChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<readingLevelFilterChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, null);
			NativeInteropCallbackManager.ICallback		notificationCallback	= null;
			ReaderDataChangedNotification.ReadingLevelFilterCallbackDelegate
														notificationDelegate	= null;

			try {
				// Resolved before the delegate is built.
				notificationCallback	= NativeInteropCallbackManager.GetCallbackById(para.notificationCallbackId);
			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				// Sends the new List of ReadingLevel values as v.
				notificationDelegate = delegate(List<ReadingLevel> readingLevelFilter) {
					NativeInteropCallbackResult	response	= new NativeInteropCallbackResult(1, readingLevelFilter);
					notificationCallback.Call(LitJson.JsonMapper.ToJson(response));
				};
				try {
					// Registered on the notifier before being stored.
					readerData.readerDataChangedNotification.registerReadingLevelFilterChangedNotification(notificationDelegate);

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			if(result.s == 1) {
				try {
					// Stored under the notification id's string form.
					callbackCollection[para.notificationCallbackId.ToString()] = new ChangedNotificationCallback(notificationCallback, notificationDelegate);
				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void	unregisterReadingLevelFilterChangedNotification(string message) {

		// Reverses the reading level filter registration.
		readingLevelFilterChangedNotificationParameter	para	= LitJson.JsonMapper.ToObject<readingLevelFilterChangedNotificationParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {

			NativeInteropCallbackResult			result			= new NativeInteropCallbackResult(1, null);
			ChangedNotificationCallback			callback		= null;

			try {
				// Unknown ids give s = 0.
				callback	= callbackCollection[para.notificationCallbackId.ToString()];

			} catch(System.Exception e) {
				result.s	= 0;
				result.v	= NativeInteropExceptionTranslator.TranslateException(e);
			}

			if(result.s == 1) {
				try {
					// Cast back to ReadingLevelFilterCallbackDelegate.
					readerData.readerDataChangedNotification.unregisterReadingLevelFilterChangedNotification(
						(ReaderDataChangedNotification.ReadingLevelFilterCallbackDelegate)callback.notificationDelegate);
					// Removed after the notifier call returned.
					callbackCollection.Remove(para.notificationCallbackId.ToString());

					// Disposed last.
					callback.nativeInteropCallback.Dispose();

				} catch(System.Exception e) {
					result.s	= 0;
					result.v	= NativeInteropExceptionTranslator.TranslateException(e);
				}
			}

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// ===============================================================================
	public void getAppLaunchMarketingImage(string message) {
		// Returns the app-launch marketing image.
		getAppLaunchMarketingImageParameter	para	= LitJson.JsonMapper.ToObject<getAppLaunchMarketingImageParameter>(message);

		using(NativeInteropCallbackManager.ICallback resultCallback = NativeInteropCallbackManager.GetCallbackById(para.resultCallbackId)) {
			// The image is computed while the reply is being built, outside any try.
			NativeInteropCallbackResult					result					= new NativeInteropCallbackResult(1, readerData.AppLaunchMarketingImage());

			resultCallback.Call(LitJson.JsonMapper.ToJson(result));
		}
	}

	// C++ 側から処理を返してもらう為に呼び出されるメソッド
	public void	exitTelrotecBook(string str) {
		// Logs the raw string before forwarding it, so each exit payload appears in the Unity log.
		Debug.Log("call TelrotecBookEngineCallback: msg:" + str);
		// Passes the same string to bookLauncher.TelrotecOnExit without parsing it. Unlike the
		// JSON handlers, this method sends no reply.
		readerMain.bookLauncher.TelrotecOnExit(str);
	}
}
