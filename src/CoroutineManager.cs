using UnityEngine;
using System.Collections;

/// <summary>
/// Lets classes that are not MonoBehaviours run coroutines: every coroutine started here runs on
/// the MonoBehaviour given at construction, and stops when that MonoBehaviour is destroyed.
/// </summary>
public class CoroutineManager {
	private MonoBehaviour monoBehaviour;

	public CoroutineManager(MonoBehaviour monoBehaviour) {
		this.monoBehaviour = monoBehaviour;
	}

	public Coroutine StartCoroutine(IEnumerator enumerator) {
		return monoBehaviour.StartCoroutine(enumerator);
	}

	public ImprovedCoroutine StartImprovedCoroutine(IEnumerator enumerator) {
		return new ImprovedCoroutine(this, enumerator);
	}

	public ImprovedCoroutineWithReturn<TReturn> StartImprovedCoroutineWithReturn<TReturn>(IEnumerator enumerator) {
		return new ImprovedCoroutineWithReturn<TReturn>(this, enumerator);
	}
}
