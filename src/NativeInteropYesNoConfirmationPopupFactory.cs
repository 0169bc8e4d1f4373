/*
 * Shows a native yes/no question and lets Unity code first wait for the popup to be created, then
 * for the answer. CreatePopup runs CreatePopupEnumerator as a coroutine that constructs a
 * YesNoConfirmationPopup. The popup registers two Unity callbacks and sends the question with
 * their ids to the native create callback. WaitForCreation polls until the creation callback has
 * run and clears its handle. A successful creation supplies a native dispose callback id, which
 * Dispose later calls. Answers arrive through OnUserResponseCallback and end the wait behind
 * UnityCoroutine.
 */
using LitJson;
using System.Collections;
using System;
using UnityEngine;

public class NativeInteropYesNoConfirmationPopupFactory : IYesNoConfirmationPopupFactory
{
    /// <summary>
    /// Serialized by JsonMapper.ToJson; the field names are the JSON keys the native create
    /// callback reads.
    /// </summary>
    private class CreatePopupCallbackArgs
    {
        public string questionString;

        public int onUserResponseCallbackId;
        public int resultCallbackId;

        public CreatePopupCallbackArgs(string questionString, int onUserResponseCallbackId, int resultCallbackId)  {
            this.questionString = questionString;
            this.onUserResponseCallbackId = onUserResponseCallbackId;
            this.resultCallbackId = resultCallbackId;
        }
    }
    /// <summary>
    /// Value of a successful creation result: the id of the native callback that closes this popup.
    /// </summary>
    private class CreatePopupResultCallbackResultValue
    {
        public int disposePopupCallbackId;
    }

    private class OnUserResponseCallbackResultValue
    {
        public string confirmationResult;
    }

    private class YesNoConfirmationPopup : IYesNoConfirmationPopup
    {
        private CoroutineManager coroutineManager;

        /// <summary>
        /// Non-null until CreatePopupResultCallback finishes; WaitForCreationEnumerator treats null
        /// as "creation done".
        /// </summary>
        private NativeInteropUnityCallbackManager.IReigsteredCallbackHandle createPopupResultCallbackHandle;

        private NativeInteropError createPopupError = null;

        /// <summary>
        /// Set only when creation succeeds; stays null after a creation error, and Dispose then
        /// makes no native close call.
        /// </summary>
        private NativeInteropCallbackManager.ICallback disposePopupCallback;

        private NativeInteropUnityCallbackManager.IReigsteredCallbackHandle onUserResponseCallbackHandle;

        /// <summary>
        /// Null means no answer yet; this lets GetConfirmationResult tell "no response" apart from
        /// either enum value.
        /// </summary>
        private YesNoConfirmationPopupConfirmationResult? confirmationResult = null;

        private NativeInteropError onUserResponseError = null;

        private ImprovedCoroutine waitForConfirmationResultCoroutine;

        public YesNoConfirmationPopup(NativeInteropYesNoConfirmationPopupFactory yesNoConfirmationPopupFactory, CoroutineManager coroutineManager, string questionString)
        {
            this.coroutineManager = coroutineManager;
            createPopupResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback(this.CreatePopupResultCallback);
            onUserResponseCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback(this.OnUserResponseCallback);

            // The native request is sent after both callbacks are registered, so their ids are
            // valid by the time the native side uses them.
            yesNoConfirmationPopupFactory.CreatePopupInternal(questionString, onUserResponseCallbackHandle.Id, createPopupResultCallbackHandle.Id);

            // The answer-wait coroutine starts at once, while the creation wait starts only when
            // WaitForCreation is called.
            waitForConfirmationResultCoroutine = this.WaitForConfirmationResult();
        }

        public Coroutine UnityCoroutine
        {
            get
            {
                return waitForConfirmationResultCoroutine.UnityCoroutine;
            }
        }

        public ImprovedCoroutine WaitForCreation()
        {
            return coroutineManager.StartImprovedCoroutine(this.WaitForCreationEnumerator());
        }

        private IEnumerator WaitForCreationEnumerator()
        {
            while (createPopupResultCallbackHandle != null)
            {
                yield return null;
            }

            // Runs only after the creation callback cleared its handle, so createPopupError is
            // final at this point.
            if (createPopupError != null)
                throw new NativeInteropErrorException(createPopupError);
        }

        /// <summary>
        /// Throws if called before any answer or error has arrived; a recorded error wins over any
        /// earlier answer.
        /// </summary>
        public YesNoConfirmationPopupConfirmationResult GetConfirmationResult()
        {
            if (onUserResponseError != null)
                throw new NativeInteropErrorException(onUserResponseError);

            if (!confirmationResult.HasValue)
                throw new Exception("No confirmation result available for YesNoConfirmationPopup");

            return confirmationResult.Value;
        }

        /// <summary>
        /// Tells the native side to close the popup through its dispose callback, then releases
        /// that callback, then unregisters the answer callback. Null checks cover popups whose
        /// creation never completed or already cleaned up.
        /// </summary>
        public void Dispose()
        {
            if (createPopupResultCallbackHandle != null)
            {
                createPopupResultCallbackHandle.Dispose();
            }
            if (disposePopupCallback != null)
            {
                disposePopupCallback.Call("{}");
                disposePopupCallback.Dispose();
            }
            if (onUserResponseCallbackHandle != null)
            {
                onUserResponseCallbackHandle.Dispose();
            }
        }

        private void CreatePopupResultCallback(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            // Disposing at the end of the using block unregisters the creation callback after its
            // single use.
            using (createPopupResultCallbackHandle)
            {
                NativeInteropCallbackResult callbackResult = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<CreatePopupResultCallbackResultValue>(arg);

                if (callbackResult.s == 0)
                {
                    createPopupError = (NativeInteropError) callbackResult.v;
                }
                else
                {
                    CreatePopupResultCallbackResultValue resultValue = (CreatePopupResultCallbackResultValue) callbackResult.v;
                    // Looks up the native close callback by the id the native side returned,
                    // keeping it for Dispose.
                    disposePopupCallback = NativeInteropCallbackManager.GetCallbackById(resultValue.disposePopupCallbackId);
                }

                resultCallback.Call("{\"s\":1,\"v\":{}}");

            }

            // Clearing the field signals WaitForCreationEnumerator that creation has finished and
            // keeps Dispose from touching the disposed handle.
            createPopupResultCallbackHandle = null;
        }

        /// <summary>
        /// No using block here: this handle stays registered until Dispose, so a later answer
        /// overwrites the earlier one.
        /// </summary>
        private void OnUserResponseCallback(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            NativeInteropCallbackResult callbackResult = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<OnUserResponseCallbackResultValue>(arg);

            if (callbackResult.s == 0)
            {
                onUserResponseError = (NativeInteropError) callbackResult.v;
            }
            else
            {
                string confirmationResult = ((OnUserResponseCallbackResultValue) callbackResult.v).confirmationResult;
                if (confirmationResult == "YES")
                {
                    this.confirmationResult = YesNoConfirmationPopupConfirmationResult.YES;
                }
                else if (confirmationResult == "NO")
                {
                    this.confirmationResult = YesNoConfirmationPopupConfirmationResult.NO;
                }
                else
                {
                    // An unknown answer is stored as an error first, so the wait ends and
                    // GetConfirmationResult throws it. RegisteredCallbackHandle.Call then reports
                    // the thrown exception to the native side in place of the acknowledgement.
                    Exception exception = new Exception(String.Format("Invalid yes/no confirmation popup result \"{0}\" (result must be one of \"YES\" or \"NO\")", confirmationResult));
                    onUserResponseError = NativeInteropExceptionTranslator.TranslateException(exception);
                    throw exception;
                }
            }

            resultCallback.Call("{\"s\":1,\"v\":{}}");
        }

        private ImprovedCoroutine WaitForConfirmationResult()
        {
            return coroutineManager.StartImprovedCoroutine(this.WaitForConfirmationResultEnumerator());
        }

        private IEnumerator WaitForConfirmationResultEnumerator()
        {
            // Ends on the first answer or error, whichever arrives first.
            while (!confirmationResult.HasValue && onUserResponseError == null)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Native creation callback shared by every popup from this factory; it is released in Dispose.
    /// </summary>
    private NativeInteropCallbackManager.ICallback createPopupCallback;

    public NativeInteropYesNoConfirmationPopupFactory(int createYesNoConfirmationPopupCallbackId)
    {
        createPopupCallback = NativeInteropCallbackManager.GetCallbackById(createYesNoConfirmationPopupCallbackId);
    }

    public ImprovedCoroutineWithReturn<IYesNoConfirmationPopup> CreatePopup(CoroutineManager coroutineManager, string questionString)
    {
        return coroutineManager.StartImprovedCoroutineWithReturn<IYesNoConfirmationPopup>(this.CreatePopupEnumerator(coroutineManager, questionString));
    }

    private IEnumerator CreatePopupEnumerator(CoroutineManager coroutineManager, string questionString)
    {
        // Constructing the popup already sends the native create request.
        YesNoConfirmationPopup popup = new YesNoConfirmationPopup(this, coroutineManager, questionString);
        ImprovedCoroutine waitForCreationCoroutine = popup.WaitForCreation();
        // Suspends this coroutine until the creation callback has run.
        yield return waitForCreationCoroutine.UnityCoroutine;
        // Rethrows a creation error recorded by the wait coroutine here, before the popup is
        // yielded to the caller.
        waitForCreationCoroutine.CheckForException();
        yield return popup;
    }

    public void Dispose()
    {
        createPopupCallback.Dispose();
    }

    /// <summary>
    /// Sends the question and both callback ids to the native side as one JSON object.
    /// </summary>
    private void CreatePopupInternal(string questionString, int onUserResponseCallbackId, int resultCallbackId)
    {
        CreatePopupCallbackArgs args = new CreatePopupCallbackArgs(questionString, onUserResponseCallbackId, resultCallbackId);
        string argsJsonStr = JsonMapper.ToJson(args);
        createPopupCallback.Call(argsJsonStr);
    }
}
