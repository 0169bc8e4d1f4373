using System;
using System.Collections;
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	/// <summary>
	/// Timing helpers for the pages' coroutines.
	/// </summary>
	public static class AUTimerUtils
	{
		/// <summary>
		/// Run with StartCoroutine: waits delay seconds, then calls action (with no object).
		/// </summary>
		public static IEnumerator ExecuteActionAfterDelay(float delay, Action<UnityEngine.Object> action)
		{
			yield return new WaitForSeconds(delay);
			action(null);
		}
	}
}
