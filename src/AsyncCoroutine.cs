using System;
using System.Collections;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs blocking work on a background thread while a coroutine waits for it, so the frame loop
/// goes on. StartAsyncCoroutine starts the work; yield the returned coroutine, then call
/// EndAsyncCoroutine, which rethrows whatever the work threw.
/// </summary>
public class AsyncCoroutine {
	public delegate void WorkDelegate();

	private CoroutineManager coroutineManager;
	private WorkDelegate work;

	private volatile bool done = false;
	private Exception workException;

	public AsyncCoroutine(CoroutineManager coroutineManager, WorkDelegate work) {
		this.coroutineManager = coroutineManager;
		this.work = work;
	}

	public Coroutine StartAsyncCoroutine() {
		Thread thread = new Thread(WorkThreadMain);
		thread.IsBackground = true;
		thread.Start();
		return coroutineManager.StartCoroutine(WaitForWorkEnumerator());
	}

	public void EndAsyncCoroutine() {
		if (!done) {
			throw new InvalidOperationException("Asynchronous work has not finished yet.");
		}
		if (workException != null) {
			throw workException;
		}
	}

	private void WorkThreadMain() {
		try {
			work();
		} catch (Exception e) {
			workException = e;
		} finally {
			done = true;
		}
	}

	private IEnumerator WaitForWorkEnumerator() {
		while (!done) {
			yield return null;
		}
	}
}
