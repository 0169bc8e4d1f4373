/*
 * Exercises the improved coroutine wrapper from CoroutineManager. Each public test is itself a
 * coroutine: it starts an inner enumerator, yields on its UnityCoroutine until that run ends, and
 * then calls CheckForException or GetReturnValue to read what the run left behind. The inner
 * enumerators either finish normally, throw an ApplicationException before or after their first
 * yield, yield an int as a result, or wait long enough for several coroutines to wait on the same
 * one. Results are reported only through log messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class CoroutineTests {

  public static IEnumerator TestImprovedCoroutineNoException(CoroutineManager coroutineManager) {
    Debug.Log("Running CoroutineTests.TestImprovedCoroutineNoException()...");

    // Test Case 1: Don't throw an exception.
    ImprovedCoroutine coroutine = coroutineManager.StartImprovedCoroutine(
        TestImprovedCoroutineNoExceptionInternalEnumerator());
    // Yielding the wrapped Unity coroutine suspends this test until the inner enumerator finishes,
    // here after its 2 + 3 = 5 seconds of waits.
    yield return coroutine.UnityCoroutine;
    // With nothing thrown inside the inner coroutine, this call is expected to return quietly.
    coroutine.CheckForException();

    Debug.Log("Done running CoroutineTests.TestImprovedCoroutineNoException()...");
  }

  private static IEnumerator TestImprovedCoroutineNoExceptionInternalEnumerator() {
    Debug.Log("Entering improved coroutine...");

    Debug.Log("Waiting 2 seconds in improved coroutine...");
    yield return new WaitForSeconds(2.0f);

    Debug.Log("Waiting 3 seconds in improved coroutine...");
    yield return new WaitForSeconds(3.0f);

    Debug.Log("Exiting improved coroutine...");
  }

  /// <summary>
  /// Follows the same pattern as the first test, but here the failure is expected.
  /// CheckForException is wrapped in a try that catches only ApplicationException, so any other
  /// exception type escapes this test coroutine.
  /// </summary>
  public static IEnumerator TestImprovedCoroutineExceptionBeforeFirstYield(CoroutineManager coroutineManager) {
    Debug.Log("Running CoroutineTests.TestImprovedCoroutineExceptionBeforeFirstYield()...");

    // Test Case 2: Start the coroutine, wait one frame, and then throw an exception within the enumerator before reaching the first "yield return" statement. 
    Debug.Log("Before creating improved coroutine...");
    // The inner enumerator throws on its very first step, and the test expects the wrapper to hold
    // that exception until CheckForException is called.
    ImprovedCoroutine coroutine = coroutineManager.StartImprovedCoroutine(
        TestImprovedCoroutineExceptionBeforeFirstYieldInternalEnumerator());
    Debug.Log("After creating improved coroutine before test yields...");
    yield return coroutine.UnityCoroutine;
    Debug.Log("After test yields before CheckForException()...");
    // The ApplicationException raised inside the inner coroutine is expected to surface here. If
    // it does not, execution simply reaches the next log line.
    try {
      coroutine.CheckForException();
      Debug.Log("After CheckForException()...");
    }
    catch (ApplicationException e) {
      Debug.Log(string.Format(
          "Caught ApplicationException as expected.  Message: {0}",
          e));
    }

    Debug.Log("Done running CoroutineTests.TestImprovedCoroutineExceptionBeforeFirstYield()...");
  }

  /// <summary>
  /// Throws on the first MoveNext, before any value is produced, so the wrapper sees an exception
  /// without ever receiving a yielded item.
  /// </summary>
  private static IEnumerator TestImprovedCoroutineExceptionBeforeFirstYieldInternalEnumerator() {
    Debug.Log("Entering improved coroutine...");

    Debug.Log("Throwing exception...");
    throw new ApplicationException(
        "Thrown inside improved coroutine before first yield.");
    yield break;  // This line is here for the compiler to interpret this method as a coroutine.
  }

  /// <summary>
  /// Performs the same check as the previous test, with the throw moved after a 2-second wait so
  /// the failure arises on a later step of the inner coroutine.
  /// </summary>
  public static IEnumerator TestImprovedCoroutineExceptionAfterFirstYield(CoroutineManager coroutineManager) {
    Debug.Log("Running CoroutineTests.TestImprovedCoroutineExceptionAfterFirstYield()...");

    // Test Case 3: Start the coroutine, wait one frame, and then throw an exception within the enumerator after yielding one time.
    Debug.Log("Before creating improved coroutine...");
    ImprovedCoroutine coroutine = coroutineManager.StartImprovedCoroutine(
        TestImprovedCoroutineExceptionAfterFirstYieldInternalEnumerator());
    Debug.Log("After creating improved coroutine before test yields...");
    yield return coroutine.UnityCoroutine;
    Debug.Log("After test yields before CheckForException()...");
    try {
      coroutine.CheckForException();
      Debug.Log("After CheckForException()...");
    }
    catch (ApplicationException e) {
      Debug.Log(string.Format(
          "Caught ApplicationException as expected.  Message: {0}",
          e));
    }

    Debug.Log("Done running CoroutineTests.TestImprovedCoroutineExceptionAfterFirstYield()...");
  }

  private static IEnumerator TestImprovedCoroutineExceptionAfterFirstYieldInternalEnumerator() {
    Debug.Log("Entering improved coroutine...");

    // Wait a few seconds here to keep the coroutine from exiting early.
    Debug.Log("Waiting 2 seconds in improved coroutine...");
    yield return new WaitForSeconds(2.0f);

    Debug.Log("Throwing exception...");
    throw new ApplicationException(
        "Thrown inside improved coroutine after first yield.");
  }

  /// <summary>
  /// Uses the generic wrapper so that the inner coroutine's result can be read back as an int.
  /// </summary>
  public static IEnumerator TestImprovedCoroutineWithReturnNoException(CoroutineManager coroutineManager) {
    Debug.Log("Running CoroutineTests.TestImprovedCoroutineNoException()...");

    // Test Case 4: Improved coroutine with return value without exception.
    ImprovedCoroutineWithReturn<int> coroutine
        = coroutineManager.StartImprovedCoroutineWithReturn<int>(
            TestImprovedCoroutineWithReturnNoExceptionInternalEnumerator());
    yield return coroutine.UnityCoroutine;
    // Once the inner run has ended, this reads back the int the enumerator yielded; with the
    // enumerator below, that is 12345.
    int retVal = coroutine.GetReturnValue();
    Debug.Log(string.Format("Got return value: {0}", retVal));

    Debug.Log("Done running CoroutineTests.TestImprovedCoroutineNoException()...");
  }

  private static IEnumerator TestImprovedCoroutineWithReturnNoExceptionInternalEnumerator() {
    Debug.Log("Entering improved coroutine...");

    // Wait a few seconds here to keep the coroutine from exiting early.
    Debug.Log("Waiting 2 seconds in improved coroutine...");
    yield return new WaitForSeconds(2.0f);

    Debug.Log("Returning value...");
    // This int, not the earlier WaitForSeconds, is the value the test reads through
    // GetReturnValue.
    yield return 12345;

    Debug.Log("Exiting improved coroutine...");
  }

  public static IEnumerator TestImprovedCoroutineWaitOnCoroutineMultipleTimes(CoroutineManager coroutineManager) {
    Log.I("Running CoroutineTests.TestImprovedCoroutineWaitOnCoroutineMultipleTimes()...");
    
    Log.I("Starting long running coroutine...");
    // The long-running coroutine must be started first, because both waiting coroutines receive
    // its handle.
    ImprovedCoroutine longRunningCoroutine = coroutineManager.StartImprovedCoroutine(
        TestImprovedCoroutineWaitOnCoroutineMultipleTimesLongRunningInternalEnumerator());

    Log.I("Starting waiting coroutine 0...");
    ImprovedCoroutine waitingCoroutine0 = coroutineManager.StartImprovedCoroutine(
        TestImprovedCoroutineWaitOnCoroutineMultipleTimesWaitOnCoroutineInternalEnumerator(
        longRunningCoroutine, 0));

    Log.I("Starting waiting coroutine 1...");
    ImprovedCoroutine waitingCoroutine1 = coroutineManager.StartImprovedCoroutine(
        TestImprovedCoroutineWaitOnCoroutineMultipleTimesWaitOnCoroutineInternalEnumerator(
        longRunningCoroutine, 1));

    Log.I("Waiting on long running coroutine...");
    // Three coroutines now wait on the same UnityCoroutine: this test and the two waiters. Each of
    // them resumes once the 10-second wait ends.
    yield return longRunningCoroutine.UnityCoroutine;
    longRunningCoroutine.CheckForException();

    Log.I("Waiting on waiting coroutine 0...");
    // Both waiters depend on that same 10-second wait, so by this point each only has its
    // CheckForException call and a log line left to run.
    yield return waitingCoroutine0.UnityCoroutine;
    waitingCoroutine0.CheckForException();

    Log.I("Waiting on waiting coroutine 1...");
    yield return waitingCoroutine1.UnityCoroutine;
    waitingCoroutine1.CheckForException();

    Log.I("Done running CoroutineTests.TestImprovedCoroutineWaitOnCoroutineMultipleTimes()...");
  }

  private static IEnumerator TestImprovedCoroutineWaitOnCoroutineMultipleTimesLongRunningInternalEnumerator() {
    Log.I("Long running enumerator - Waiting for 10 seconds...");
    yield return new WaitForSeconds(10.0f);
    Log.I("Long running enumerator - Done waiting.");
  }

  /// <summary>
  /// Waits on a coroutine that other coroutines may also be waiting on, then rethrows any exception
  /// that coroutine recorded; id only tags the log lines.
  /// </summary>
  private static IEnumerator TestImprovedCoroutineWaitOnCoroutineMultipleTimesWaitOnCoroutineInternalEnumerator(
      ImprovedCoroutine coroutineToWaitOn, int id) {
    Log.I("Wait on coroutine enumerator {0} - Waiting...", id);
    yield return coroutineToWaitOn.UnityCoroutine;
    coroutineToWaitOn.CheckForException();
    Log.I("Wait on coroutine enumerator {0} - Done waiting.", id);
  }
}
