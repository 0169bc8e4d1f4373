/*
 * Tests for the coroutine manager's wrappers. Each test resets the host, starts coroutines on a
 * fresh behaviour through a CoroutineManager, and advances them by running host frames. Together
 * they pin three rules: a coroutine with return keeps the first value yielded after its wait and
 * goes no further; an exception inside a coroutine is held and raised only by CheckForException;
 * and every coroutine waiting on UnityCoroutine resumes when it ends.
 */
using System;
using System.Collections;
using UnityEngine;
using Xunit;

namespace Reader.Tests
{
	/// <summary>The coroutine rules every server call, download and book load rests on, run over frames.</summary>
	[Collection("UnityEngine.Host")]
	public class ImprovedCoroutineTests
	{
		/// <summary>
		/// An empty behaviour is enough to host coroutines, since StartCoroutine belongs to
		/// MonoBehaviour.
		/// </summary>
		class Holder : MonoBehaviour { }

		static CoroutineManager Manager()
		{
			Host.Reset();
			return new CoroutineManager(new GameObject("coroutines").AddComponent<Holder>());
		}

		static IEnumerator Returns()
		{
			yield return new WaitForSeconds(0.5f);
			yield return 12345;
			// This is reached only if the wrapper steps past 12345, a step the test requires it
			// not to take.
			throw new InvalidOperationException("advanced past the returned value");
		}

		static IEnumerator Throws(bool beforeFirstYield)
		{
			// The flag puts the throw either on the first MoveNext or on the second, one frame
			// later.
			if (!beforeFirstYield) yield return null;
			throw new ApplicationException("failed");
		}

		[Fact]
		public void A_coroutine_with_return_gives_its_first_value_and_stops_there()
		{
			ImprovedCoroutineWithReturn<int> coroutine = Manager().StartImprovedCoroutineWithReturn<int>(Returns());
			// Before the half-second wait ends, the return value is int's default, 0.
			Assert.Equal(0, coroutine.GetReturnValue());
			Host.Frames(30);
			Assert.Equal(12345, coroutine.GetReturnValue());
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void An_exception_in_the_coroutine_is_rethrown_to_the_one_that_checks(bool beforeFirstYield)
		{
			ImprovedCoroutine coroutine = Manager().StartImprovedCoroutine(Throws(beforeFirstYield));
			Host.Frames(3);
			// Three frames let either variant reach its throw; the exception surfaces only when
			// CheckForException is called.
			Assert.Equal("failed", Assert.Throws<ApplicationException>(() => coroutine.CheckForException()).Message);
		}

		[Fact]
		public void Several_coroutines_waiting_on_one_all_go_on_when_it_ends()
		{
			CoroutineManager manager = Manager();
			ImprovedCoroutine longRunning = manager.StartImprovedCoroutine(Wait(1f));
			int resumed = 0;
			// Three plain coroutines all yield the same UnityCoroutine, check it for an exception,
			// then count themselves.
			for (int i = 0; i < 3; i++) manager.StartCoroutine(After(longRunning, () => resumed++));
			Host.Frames(20);
			// After 20 frames the one-second wait is still running; after 40, it has ended and all
			// three waiters have resumed.
			Assert.Equal(0, resumed);
			Host.Frames(20);
			Assert.Equal(3, resumed);
		}

		static IEnumerator Wait(float seconds) { yield return new WaitForSeconds(seconds); }

		static IEnumerator After(ImprovedCoroutine coroutine, Action then)
		{
			yield return coroutine.UnityCoroutine;
			coroutine.CheckForException();
			then();
		}
	}
}
