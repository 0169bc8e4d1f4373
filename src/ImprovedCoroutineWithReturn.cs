/*
 * Runs an enumerator as a Unity coroutine through a CoroutineManager and adds result and exception
 * capture: the first non-null yielded value of type TReturn ends the run and becomes the result,
 * while other yields pass through to Unity. Callers yield UnityCoroutine to wait and then call
 * GetReturnValue, or call Detach to discard the result.
 */
using UnityEngine;
using System;
using System.Collections;

public class ImprovedCoroutineWithReturn<TReturn> {
	private CoroutineManager coroutineManager;
	private Coroutine internalUnityCoroutine;
	private bool gaveOutInternalUnityCoroutine = false;
	
	private bool detached = false;
	private bool done = false;

	private Exception thrownException;
	private TReturn returnValue = default(TReturn);
	
	public ImprovedCoroutineWithReturn(CoroutineManager coroutineManager, IEnumerator enumerator) {
		this.coroutineManager = coroutineManager;
		this.internalUnityCoroutine = coroutineManager.StartCoroutine(InternalEnumerator(enumerator));
	}
	
	public Coroutine UnityCoroutine {
		get {
			if (detached) {
				throw new InvalidOperationException("Improved coroutine has been detached.  Cannot get the underlying Unity coroutine of a detached improved coroutine.");
			} else if (!gaveOutInternalUnityCoroutine) {
				gaveOutInternalUnityCoroutine = true;
				return internalUnityCoroutine;
			} else {
				// Later calls get a separate waiter that polls done each frame, so several callers
				// can wait on one run.
				return coroutineManager.StartCoroutine(WaitForDoneEnumerator());
			}
		}
	}

	public TReturn GetReturnValue() {
		if (detached) {
			throw new InvalidOperationException("Improved coroutine has been detached.  Cannot get the return value of a detached improved coroutine.");
		} else if (thrownException != null) {
			throw thrownException;
		} else {
			// Before the run finishes, this is still default(TReturn).
			return returnValue;
		}
	}

	public void Detach() {
		if (detached) {
			throw new InvalidOperationException("Improved coroutine has been detached.  Cannot detach an improved coroutine more than once.");
		} else {
			detached = true;
			if (done && thrownException != null) {
				// A failure that has already happened is rethrown next frame so it still surfaces;
				// a later one is thrown by InternalEnumerator.
				coroutineManager.StartCoroutine(RethrowExceptionEnumerator());
			}
		}
	}

	private IEnumerator InternalEnumerator(IEnumerator externalEnumerator) {
		while (!done) {
			try {
				if (!externalEnumerator.MoveNext()) {
					done = true;
				}
			} catch (Exception e) {
				thrownException = e;
				done = true;
				// A detached run has no reader for thrownException, so it is thrown into the Unity
				// coroutine instead.
				if (detached) {
					throw thrownException;
				}
			}

			if (!done) {
				object yieldedValue = externalEnumerator.Current;
				if (yieldedValue != null && yieldedValue is TReturn) {
					returnValue = (TReturn)yieldedValue;
					done = true;
				} else {
					yield return yieldedValue;
				}
			}
		}
	}

	private IEnumerator WaitForDoneEnumerator() {
		while (!done) {
			yield return null;
		}
	}

	private IEnumerator RethrowExceptionEnumerator() {
		yield return null;
		throw thrownException;
	}
}
