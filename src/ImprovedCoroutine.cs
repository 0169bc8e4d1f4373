/*
 * Wraps ImprovedCoroutineWithReturn for coroutines that produce no value: the private
 * NoReturnValue type is never yielded, so the enumerator runs to completion, and CheckForException
 * rethrows any captured exception.
 */
using UnityEngine;
using System.Collections;

public class ImprovedCoroutine {
	private class NoReturnValue {}

	private ImprovedCoroutineWithReturn<NoReturnValue> internalImprovedCoroutine;
	
	public ImprovedCoroutine(CoroutineManager coroutineManager, IEnumerator enumerator) {
		internalImprovedCoroutine = new ImprovedCoroutineWithReturn<NoReturnValue>(coroutineManager, enumerator);
	}
	
	public Coroutine UnityCoroutine {
		get { return internalImprovedCoroutine.UnityCoroutine; }
	}

	public void CheckForException() {
		internalImprovedCoroutine.GetReturnValue();
	}

	public void Detach() {
		internalImprovedCoroutine.Detach();
	}
}
