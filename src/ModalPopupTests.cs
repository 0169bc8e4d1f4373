/*
 * Opens each kind of modal popup offered through ModalPopupManager and waits until it finishes.
 * Custom popups are created with a 200 by 200 size, a draw callback and a title; the callback
 * receives a window ID and an enabled flag, lays out the contents, and returns whether (or with
 * what value) the user answered. Message and yes/no popups are built from text alone. Every test
 * yields on the popup's UnityCoroutine before checking for an exception or reading the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class ModalPopupTests {

  public static IEnumerator TestBasicModalPopup(ModalPopupManager popupManager) {
    Log.I("Running ModalPopupTests.TestBasicModalPopup()...");

    ModalPopupManager.ModalPopupCoroutine popupCoroutine = popupManager.CreateModalPopup(
        new Vector2(200, 200),
        DrawBasicModalPopup,
        "Basic Modal Popup");

    yield return popupCoroutine.UnityCoroutine;
    popupCoroutine.CheckForException();
    
    Log.I("Done running ModalPopupTests.TestBasicModalPopup()...");
  }

  /// <summary>
  /// Returns true only during the GUI pass in which Dismiss is clicked, since GUILayout.Button
  /// reports a click just for that event; every other call returns false.
  /// </summary>
  private static bool DrawBasicModalPopup(int windowId, bool enabled) {
    bool result = false;
    GUILayout.Label(string.Format(
        "This is a basic modal popup (window ID = {0}, enabled = {1}).",
        windowId,
        enabled));
    if (GUILayout.Button("Dismiss")) {
      result = true;
    }
    return result;
  }

  public static IEnumerator TestBasicModalPopupWithReturn(ModalPopupManager popupManager) {
    Log.I("Running ModalPopupTests.TestBasicModalPopupWithReturn()...");

    ModalPopupManager.ModalPopupCoroutineWithReturn<string> popupCoroutine
        = popupManager.CreateModalPopupWithReturn<string>(
            new Vector2(200, 200),
            DrawBasicModalPopupWithReturn,
            "Basic Modal Popup With Return");

    yield return popupCoroutine.UnityCoroutine;
    string retVal = popupCoroutine.GetReturnValue();
    Log.I("Got return value: {0}", retVal);

    Log.I("Done running ModalPopupTests.TestBasicModalPopupWithReturn()...");
  }

  /// <summary>
  /// Returns null on every pass without a click, and the lowercase fruit name on the pass in which
  /// one of the three buttons is clicked.
  /// </summary>
  private static string DrawBasicModalPopupWithReturn(int windowId, bool enabled) {
    string returnVal = null;
    GUILayout.Label(string.Format(
        "This is a basic modal popup with a return value (window ID = {0}, enabled = {1}).",
        windowId,
        enabled));
    if (GUILayout.Button("Apple")) {
      returnVal = "apple";
    }
    if (GUILayout.Button("Orange")) {
      returnVal = "orange";
    }
    if (GUILayout.Button("Banana")) {
      returnVal = "banana";
    }
    return returnVal;
  }

  public static IEnumerator TestBasicModalMessagePopup(ModalPopupManager popupManager) {
    Log.I("Running ModalPopupTests.TestBasicModalMessagePopup()...");

    ModalMessagePopup messagePopup = new ModalMessagePopup(
        popupManager,
        "Basic Modal Message Popup",
        "This is a basic modal message popup.",
        "Ok");

    // The message popup is built directly on the manager, and this test waits on it like any other
    // improved coroutine.
    yield return messagePopup.UnityCoroutine;
    messagePopup.CheckForException();
    
    Log.I("Done running ModalPopupTests.TestBasicModalMessagePopup()...");
  }

  public static IEnumerator TestBasicModalYesNoConfirmationPopup(ModalPopupManager popupManager) {
    Log.I("Running ModalPopupTests.TestBasicModalYesNoConfirmationPopup()...");

    ModalYesNoConfirmationPopup confirmationPopup = new ModalYesNoConfirmationPopup(
        popupManager,
        "Basic Modal Yes/No Confirmation Popup",
        "This is a basic modal yes/no confirmation popup.",
        "Ok",
        "Cancel");

    yield return confirmationPopup.UnityCoroutine;
    // The result is an enum, so Enum.GetName turns it into its member name for the log line.
    ModalYesNoConfirmationPopup.ConfirmationResult retVal = confirmationPopup.GetConfirmationResult();
    Log.I("Got confirmation result: {0}", Enum.GetName(typeof(ModalYesNoConfirmationPopup.ConfirmationResult), retVal));
    
    Log.I("Done running ModalPopupTests.TestBasicModalYesNoConfirmationPopup()...");
  }
}
