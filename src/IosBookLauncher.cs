/*
 * Launches a book engine by name and tears it down again. The bookEngine field is the busy marker:
 * it is non-null from a successful lookup until hide, forced cancel or a failed check or launch.
 * startBook checks CanLaunchBook and substitutes its own onCanDisplay for the caller's. It also
 * records the scene's MonoBehaviours and starts a one-shot timer plus a main-thread polling
 * coroutine before calling LaunchBook. If display is reported in time, the timer stops; otherwise
 * the coroutine calls forceCancelBusyEngine, which reloads the scene, destroys unrecorded
 * GameObjects and reports the exception. didHideBookEngine is the normal end: it reloads the scene
 * and reports null.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Timers;


public class IosBookLauncher {
	public delegate void OnDidTerminateCallbackDelegate(Exception e);

	private IosStoreBookEngineClient.OnCanDisplayCallbackDelegate onCanDisplayCallbackDelegate;
	
	private BookEngineManager bookEngineManager;
	private IBookEngine bookEngine;
	private OnDidTerminateCallbackDelegate onDidTerminateCallbackDelegate;
	/// <summary>
	/// Snapshot of MonoBehaviours taken at launch. forceCancelBusyEngine keeps only GameObjects
	/// whose name matches one of these, so any object that shares such a name also survives.
	/// </summary>
	UnityEngine.Object[] activeObjects;

	private Timer timer;
	/// <summary>
	/// Marked volatile because the timer's thread writes it while the main-thread coroutine reads
	/// it.
	/// </summary>
	private volatile bool timedOut;
	
	public IosBookLauncher(BookEngineManager bookEngineManager)
	{
		this.bookEngineManager = bookEngineManager;
	}

	public void startBook(string engineName,
	                      string bookPath, string userPath,
	                      IosStoreBookEngineClient.OnCanAttachCallbackDelegate onCanAttachCallbackDelegate,
	                      IosStoreBookEngineClient.OnCanDisplayCallbackDelegate onCanDisplayCallbackDelegate,
	                      IosStoreBookEngineClient.OnCanExitCallbackDelegate onCanExitCallbackDelegate,
	                      IosStoreBookEngineClient.OnEngineIsActiveCallbackDelegate onEngineIsActiveCallbackDelegate,
	                      IosStoreBookEngineClient.OnUserActivityCallbackDelegate onUserActivityCallbackDelegate,
	                      IosStoreBookEngineClient.OnAnalyticsEventCallbackDelegate onAnalyticsEventCallbackDelegate,
	                      OnDidTerminateCallbackDelegate onDidTerminateCallbackDelegate)
	{
		// Only one launch at a time; a second call before teardown throws without touching the
		// running engine.
		if (bookEngine!=null) {
			throw new IosBookEngineEngineManagerBusyException("Book Engine is busy");
		}
		
		//Get Engine by engine name
		try
		{
			bookEngine = bookEngineManager.getBookEngineByName(engineName);
		}
		catch(System.Exception e){
			bookEngine = null;
			throw new IosBookEngineUnrecognizedEngineNameException("Book Engine name " + engineName + " is not found", e);
		}
		
		//test launch
		bool testLaunchResult;
		try
		{
			testLaunchResult = bookEngine.CanLaunchBook(bookPath);
		}
		catch(System.Exception e){
			bookEngine = null;
			throw new IosBookEngineEngineOperationFailedException("Failed checking launch-ability: " + bookPath, e);
		}
		// Each failure before the timer starts resets bookEngine, so the launcher stays usable for
		// the next call.
		if(!testLaunchResult){
			bookEngine = null;
			throw new IosBookEngineEngineOperationFailedException("Book engine ("+ engineName + ")" + "return false in CanLaunchBook(): " + bookPath);
		}
		
		// The launcher's own onCanDisplay is passed instead of the caller's, so the timer stops
		// before the caller's delegate runs.
		IosStoreBookEngineClient iosStoreBookEngineClient = new IosStoreBookEngineClient(onCanAttachCallbackDelegate, onCanDisplay, onCanExitCallbackDelegate, onEngineIsActiveCallbackDelegate, onUserActivityCallbackDelegate, onAnalyticsEventCallbackDelegate);
		this.onDidTerminateCallbackDelegate = onDidTerminateCallbackDelegate;
		this.onCanDisplayCallbackDelegate = onCanDisplayCallbackDelegate;
		//Store the activeObjects in the Scene
		activeObjects = UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour));
		
			// One-shot 60000 ms timeout, started before LaunchBook, since an engine may report
			// display during it. If onCanDisplay is not called first, the launch is cancelled.
			timedOut = false;
			timer = new Timer(60000);
			timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
   			timer.AutoReset = false;
			timer.Start();
			// Requires a scene object with this name that carries
			// IosBookEngineSendMessageListener, because the polling coroutine runs on that
			// component.
			GameObject listenerObject = GameObject.Find("IosBookEngineSendMessageListener");
			listenerObject.GetComponent<IosBookEngineSendMessageListener>().StartCoroutine(waitForTimedEvent());

		try
		{
			bookEngine.LaunchBook(bookPath, userPath, iosStoreBookEngineClient);
		}
		catch(Exception e){
			// Resetting bookEngine also ends the polling coroutine on its next frame. Stopping the
			// timer keeps the timeout from firing for this failed launch.
			bookEngine = null;
			timer.Stop();
			throw new IosBookEngineEngineOperationFailedException("Exception caught in book engine ("+ engineName + ")" + " LaunchBook()", e);
		}

	}

	/// <summary>
	/// Reached through the client when the engine reports display. The timer is stopped even when
	/// no caller delegate was supplied.
	/// </summary>
	public void onCanDisplay() {
		timer.Stop();

		if (onCanDisplayCallbackDelegate != null) {
			onCanDisplayCallbackDelegate();
		}
	}

	public void didShowBookEngine() {
		//Nothing to do when book engine is shown
	}
	
	/// <summary>
	/// Runs the teardown as a coroutine on the listener so the scene load can be awaited with
	/// yield.
	/// </summary>
	public void didHideBookEngine() {
		//When Book Engine is hidden, reload SnapAuracle without a full book cycle
		GameObject gameObject = GameObject.Find("IosBookEngineSendMessageListener");
		IosBookEngineSendMessageListener iosBookEngineSendMessageListener = gameObject.GetComponent<IosBookEngineSendMessageListener>();
		iosBookEngineSendMessageListener.StartCoroutine(didHideBookEngineEnumerator());
	}
	
	public IEnumerator didHideBookEngineEnumerator() {
		// The guard makes a repeated hide, or a hide after a forced cancel, do nothing.
		if (bookEngine!=null) {
			bookEngine = null;
			yield return Application.LoadLevelAsync("ReaderNativeStoreUiBackEndIos");
			// A null exception signals a normal end. The delegate is then cleared so it cannot
			// fire twice.
			onDidTerminateCallbackDelegate(null);
			onDidTerminateCallbackDelegate = null;
		}
	}
	
	/// <summary>
	/// Does nothing if the engine has already been released, so a timeout that arrives after a hide
	/// has no effect.
	/// </summary>
	public IEnumerator forceCancelBusyEngine(Exception e) {
		if (bookEngine!=null) {
			bookEngine = null;
			timer.Stop();
			yield return Application.LoadLevelAsync("ReaderNativeStoreUiBackEndIos");
			// After the reload, each GameObject whose name matches no recorded launch-time object
			// is destroyed. Example: recorded names {A, B} and new objects {A, C} destroy only C.
			UnityEngine.Object[] newObjectList = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
			
			//Destroy others
			foreach(UnityEngine.Object gameObject in newObjectList){
				bool found = false;
				// Recorded objects destroyed by the scene load compare equal to null through
				// Unity's overloaded ==, so they are skipped.
				foreach(UnityEngine.Object activeObject in activeObjects){
					if(activeObject!= null)
						if(activeObject.name == gameObject.name) found = true;
				}
				if(!found) UnityEngine.Object.Destroy(gameObject);
			}
			
			// Passes the cause, such as the timeout exception, on to the caller.
			onDidTerminateCallbackDelegate(e);
			onDidTerminateCallbackDelegate = null;
		}
	}

	// Raised on a worker thread; only records the timeout for the main thread.
	private void OnTimerElapsed(System.Object source, ElapsedEventArgs e)
	{
		timedOut = true;
	}

	private IEnumerator waitForTimedEvent()
	{
		// yield return null waits one frame. The loop also ends once bookEngine is cleared by a
		// hide, a cancel or a launch failure.
		while (!timedOut && bookEngine != null) {
			yield return null;
		}
		if (timedOut) {
			// Reset so the flag does not carry over into the next launch.
			timedOut = false;
			OnTimedEvent(timer, null);
		}
	}

	// Specify what you want to happen when the Elapsed event is raised.
	private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
	{
		GameObject gameObject = GameObject.Find("IosBookEngineSendMessageListener");
		IosBookEngineSendMessageListener iosBookEngineSendMessageListener = gameObject.GetComponent<IosBookEngineSendMessageListener>();
		// Called from a main-thread coroutine, since GameObject.Find and
		// StartCoroutine are Unity main-thread APIs.
		iosBookEngineSendMessageListener.StartCoroutine(forceCancelBusyEngine(new IosBookEngineEngineOperationFailedException("onCanDisplay not called before time out")));
	}

}
