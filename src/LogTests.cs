/*
 * Emits one message at each of the five Log levels, each with one integer format argument, between
 * start and end info messages.
 */
using UnityEngine;

class LogTests {

  public static void TestBasicLogMessages() {
    Log.I("Running LogTests.TestBasicLogMessages()...");

    Log.E("An error log message (format string value = {0}).", 12);
    Log.W("A warning log message (format string value = {0}).", 34);
    Log.I("An info log message (format string value = {0}).", 56);
    Log.D("A debug log message (format string value = {0}).", 78);
    Log.V("A verbose log message (format string value = {0}).", 90);

    Log.I("Done running LogTests.TestBasicLogMessages()...");
  }
}
