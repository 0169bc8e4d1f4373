/*
 * Shows a modal yes/no popup through ModalPopupManager and reports which button was pressed. The
 * constructor stores the texts and registers DrawWindow as the drawing callback of a 400x200
 * popup. Callers yield on UnityCoroutine, then call GetConfirmationResult, which throws if no
 * result was recorded.
 */
using System;
using UnityEngine;


public class ModalYesNoConfirmationPopup
{
    public enum ConfirmationResult
    {
        NO,
        YES
    }

    private string text;
    private string yesButtonText;
    private string noButtonText;


    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;

    public ModalYesNoConfirmationPopup(ModalPopupManager popupManager, string title, string text,
                                       string yesButtonText, string noButtonText) {
        this.text = text;
        this.yesButtonText = yesButtonText;
        this.noButtonText = noButtonText;

        internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(new Vector2(400, 200), DrawWindow,
                                                                            title);
    }

    public Coroutine UnityCoroutine
    {
        get { return internalCoroutine.UnityCoroutine; }
    }

    public ConfirmationResult GetConfirmationResult() {
        object confirmResultObj = internalCoroutine.GetReturnValue();
        // A null return value counts as no answer; only a non-null value is unboxed into the enum.
        if (confirmResultObj == null) {
            throw new InvalidOperationException("No confirmation result available for yes/no confirmation popup");
        }

        return (ConfirmationResult)confirmResultObj;
    }

    /// <summary>
    /// Returns null on a draw pass with no button click, else the boxed choice; the enabled flag is
    /// not read.
    /// </summary>
    private object DrawWindow(int windowId, bool enabled) {
        ConfirmationResult? confirmResult = null;


        GUILayout.BeginVertical();


        GUILayout.Label(text);

        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();

        GUILayout.FlexibleSpace();
        if (GUILayout.Button(yesButtonText)) {
            confirmResult = ConfirmationResult.YES;
        }

        // If both buttons reported a click in one pass, this later check makes NO win.
        if (GUILayout.Button(noButtonText)) {
            confirmResult = ConfirmationResult.NO;
        }

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();


        GUILayout.EndVertical();


        if (confirmResult.HasValue) {
            return confirmResult.Value;
        }

        return null;
    }
}
