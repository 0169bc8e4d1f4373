/*
 * Shows native message popups and lets Unity code wait on them. The factory holds a native "create
 * popup" callback found by id. Each MessagePopup starts a polling coroutine, registers two Unity
 * callbacks and sends their ids with the popup text as JSON. The native side then reports the
 * creation result and the dismissal through those callbacks. Each callback records dismissal or an
 * error, which ends the coroutine; CheckForException then rethrows any recorded error.
 */
using System;
using LitJson;
using UnityEngine;
using System.Collections;

public class NativeInteropMessagePopupFactory : IMessagePopupFactory, IDisposable
{
    /// <summary>
    /// JsonMapper.ToJson serializes these public fields by name, so renaming one changes the JSON
    /// key the native side receives.
    /// </summary>
    private class CreatePopupCallbackArgs
    {
        public string title;

        public string text;

        public string buttonText;

        /// <summary>
        /// Ids of the Unity callbacks registered by MessagePopup, which the native side calls on
        /// dismissal and on the creation result.
        /// </summary>
        public int onDismissCallbackId;
        public int resultCallbackId;

        public CreatePopupCallbackArgs(string title, string text, string buttonText, int onDismissCallbackId, int resultCallbackId)
        {
            this.title = title;
            this.text = text;
            this.buttonText = buttonText;
            this.onDismissCallbackId = onDismissCallbackId;
            this.resultCallbackId = resultCallbackId;
        }
    }

    private class MessagePopup : IMessagePopup, IDisposable
    {
        private bool popupDismissed = false;

        private NativeInteropError popupError = null;

        private ImprovedCoroutine waitForPopupDoneCoroutine;

        NativeInteropUnityCallbackManager.IReigsteredCallbackHandle onDismissCallbackHandle;
        NativeInteropUnityCallbackManager.IReigsteredCallbackHandle createPopupResultCallbackHandle;

        public MessagePopup(NativeInteropMessagePopupFactory messagePopupFactory, CoroutineManager coroutineManager, string title, string text, string buttonText)
        {
            // The wait coroutine polls each frame until OnDismissCallback or
            // CreatePopupResultCallback sets a flag or an error.
            waitForPopupDoneCoroutine = coroutineManager.StartImprovedCoroutine(this.WaitForPopupDoneEnumerator());

            onDismissCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback(OnDismissCallback);
            createPopupResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback(CreatePopupResultCallback);

            // Once this returns, the popup's outcome arrives only through the two registered
            // callbacks, routed by the ids passed here.
            messagePopupFactory.CreatePopupInternal(title, text, buttonText, onDismissCallbackHandle.Id, createPopupResultCallbackHandle.Id);
        }

        public Coroutine UnityCoroutine
        {
            get
            {
                return waitForPopupDoneCoroutine.UnityCoroutine;
            }
        }

        /// <summary>
        /// Meaningful only after UnityCoroutine has finished; before that, popupError may still be
        /// null even if the popup fails later.
        /// </summary>
        public void CheckForException()
        {
            if (popupError != null)
                throw new NativeInteropErrorException(popupError);
        }

        /// <summary>
        /// Either handle may already have disposed itself inside its callback;
        /// RegisteredCallbackHandle.Dispose does nothing when its function is already null, so
        /// repeating it here adds no effect.
        /// </summary>
        public void Dispose()
        {
            onDismissCallbackHandle.Dispose();
            createPopupResultCallbackHandle.Dispose();
        }

        private IEnumerator WaitForPopupDoneEnumerator()
        {
            // A creation error also ends the wait, without any dismissal having happened.
            while (!popupDismissed && popupError == null)
            {
                yield return null;
            }
        }

        private void OnDismissCallback(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            // The using block unregisters this callback's id after this call, so a second
            // dismissal from the native side cannot reach this method.
            using (onDismissCallbackHandle)
            {
                popupDismissed = true;

                NativeInteropCallbackResult callbackResult = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<System.Object >(arg);

                // Status 0 means failure, and v then holds a NativeInteropError; any other status
                // counts as a plain dismissal and v is ignored.
                if (callbackResult.s == 0)
                {
                    popupError = (NativeInteropError) callbackResult.v;
                }

                // Acknowledges the native side with a success status and an empty value, in the
                // same {"s","v"} shape as the incoming result.
                resultCallback.Call("{\"s\":1,\"v\":{}}");
            }
        }

        private void CreatePopupResultCallback(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            using (createPopupResultCallbackHandle)
            {
                NativeInteropCallbackResult callbackResult = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<System.Object>(arg);

                if (callbackResult.s == 0)
                {
                    popupError = (NativeInteropError) callbackResult.v;
                }

                resultCallback.Call("{\"s\":1,\"v\":{}}");
            }
        }
    }

    /// <summary>
    /// Native callback that builds the popup; it is shared by every popup this factory creates and
    /// released in Dispose.
    /// </summary>
    private NativeInteropCallbackManager.ICallback createPopupCallback;

    public NativeInteropMessagePopupFactory(int createMessagePopupCallbackId)
    {
        createPopupCallback = NativeInteropCallbackManager.GetCallbackById(createMessagePopupCallbackId);
    }

    public IMessagePopup CreatePopup(CoroutineManager coroutineManager, string title, string text, String buttonText)
    {
        return new MessagePopup(this, coroutineManager, title, text, buttonText);
    }

    public void Dispose()
    {
        createPopupCallback.Dispose();
    }

    /// <summary>
    /// Sends title, text, button text and both callback ids to the native side as one JSON object.
    /// </summary>
    private void CreatePopupInternal(string title, string text, string buttonText, int onDismissCallbackId, int resultCallbackId)
    {
        CreatePopupCallbackArgs args = new CreatePopupCallbackArgs(title, text, buttonText, onDismissCallbackId, resultCallbackId);
        string argsJsonStr = JsonMapper.ToJson(args);
        createPopupCallback.Call(argsJsonStr);
    }
}
