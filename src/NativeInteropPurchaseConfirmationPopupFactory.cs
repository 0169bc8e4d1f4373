/*
 * Lets Unity code ask the user, through a native popup, whether to go ahead with a purchase. The
 * factory holds a native "create popup" callback found by id. Each PurchaseConfirmationPopup
 * starts a polling coroutine, registers two Unity callbacks and sends their ids with the product
 * details as JSON. The native dismissal callback returns "CANCEL_PURCHASE" or "PERFORM_PURCHASE",
 * or an error. GetConfirmationResult reads the outcome after UnityCoroutine finishes.
 */
using System;
using LitJson;
using UnityEngine;
using System.Collections;

public class NativeInteropPurchaseConfirmationPopupFactory : IPurchaseConfirmationPopupFactory
{
    /// <summary>
    /// JsonMapper.ToJson serializes these fields by name into the arguments the native create
    /// callback reads.
    /// </summary>
    private class CreatePopupCallbackArgs
    {
        public string productName;
        public string productId;
        public string productPriceStr;

        public int onDismissCallbackId;
        public int resultCallbackId;

        public CreatePopupCallbackArgs(string productName, string productId, string productPriceStr, int onDismissCallbackId, int resultCallbackId)
        {
            this.productName = productName;
            this.productId = productId;
            this.productPriceStr = productPriceStr;
            this.onDismissCallbackId = onDismissCallbackId;
            this.resultCallbackId = resultCallbackId;
        }
    }

    /// <summary>
    /// Shape of v in a successful dismissal result; the parser is given this type so that
    /// confirmationResult is filled from the JSON.
    /// </summary>
    private class PopupOnDismissCallbackResultValue
    {
        public string confirmationResult;
    }

    private class PurchaseConfirmationPopup : IPurchaseConfirmationPopup
    {
        private bool popupDismissed = false;

        /// <summary>
        /// Holds the enum's default value until a successful dismissal sets it, so read it only
        /// once UnityCoroutine has finished.
        /// </summary>
        private PurchaseConfirmationPopupConfirmationResult popupResult;

        private NativeInteropError popupError = null;

        private ImprovedCoroutine waitForPopupDoneCoroutine;

        NativeInteropUnityCallbackManager.IReigsteredCallbackHandle onDismissCallbackHandle;
        NativeInteropUnityCallbackManager.IReigsteredCallbackHandle createPopupResultCallbackHandle;

        public PurchaseConfirmationPopup(NativeInteropPurchaseConfirmationPopupFactory purchaseConfirmationPopupFactory, CoroutineManager coroutineManager, string productName, string productId, string productPriceStr)
        {
            // Polls until the dismissal callback sets popupDismissed, or until either callback
            // records an error.
            waitForPopupDoneCoroutine = coroutineManager.StartImprovedCoroutine(this.WaitForPopupDoneEnumerator());

            onDismissCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback(OnDismissCallback);
            createPopupResultCallbackHandle = NativeInteropUnityCallbackManager.RegisterCallback(CreatePopupResultCallback);

            // Passes the callback ids so the native side can reply; the result arrives only
            // through OnDismissCallback and CreatePopupResultCallback.
            purchaseConfirmationPopupFactory.CreatePopupInternal(productName, productId, productPriceStr, onDismissCallbackHandle.Id, createPopupResultCallbackHandle.Id);
        }

        public Coroutine UnityCoroutine
        {
            get
            {
                return waitForPopupDoneCoroutine.UnityCoroutine;
            }
        }

        public PurchaseConfirmationPopupConfirmationResult GetConfirmationResult()
        {
            // A recorded error takes precedence over any result, including an error from the
            // creation callback before the popup was ever shown.
            if (popupError != null)
                throw new NativeInteropErrorException(popupError);
            return popupResult;
        }

        public void Dispose()
        {
            // A handle that already fired has disposed itself, and disposing it again does
            // nothing.
            onDismissCallbackHandle.Dispose();
            createPopupResultCallbackHandle.Dispose();
        }

        private IEnumerator WaitForPopupDoneEnumerator()
        {
            while (!popupDismissed && popupError == null)
            {
                yield return null;
            }
        }

        private void OnDismissCallback(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            // Disposing at the end of the using block unregisters the id, so at most one dismissal
            // is handled.
            using (onDismissCallbackHandle)
            {
                popupDismissed = true;

                NativeInteropCallbackResult callbackResult = NativeInteropCallbackResultJsonParser.ParseNativeInteropCallbackResult<PopupOnDismissCallbackResultValue>(arg);

                // Status 0 means v is a NativeInteropError; otherwise v is a
                // PopupOnDismissCallbackResultValue whose string must match one of the two
                // literals exactly.
                if (callbackResult.s == 0)
                {
                    popupError = (NativeInteropError) callbackResult.v;
                }
                else
                {
                    string confirmationResult = ((PopupOnDismissCallbackResultValue) callbackResult.v).confirmationResult;
                    if (confirmationResult == "CANCEL_PURCHASE")
                    {
                        popupResult = PurchaseConfirmationPopupConfirmationResult.CANCEL_PURCHASE;
                    }
                    else if (confirmationResult == "PERFORM_PURCHASE")
                    {
                        popupResult = PurchaseConfirmationPopupConfirmationResult.PERFORM_PURCHASE;
                    }
                    else
                    {
                        // For an unknown value such as "MAYBE", the error is stored first so the
                        // wait coroutine ends and GetConfirmationResult throws it. The throw then
                        // skips the acknowledgement below. RegisteredCallbackHandle.Call catches
                        // it and sends the native side a failure result instead.
                        Exception exception = new Exception(String.Format("Invalid purchase confirmation dialog result \"{0}\" (result must be one of \"CANCEL_PURCHASE\" or \"PERFORM_PURCHASE\")", confirmationResult));
                        popupError = NativeInteropExceptionTranslator.TranslateException(exception);
                        throw exception;
                    }
                }

                // Success acknowledgement with an empty value, sent only when the result parsed to
                // a valid outcome or a reported error.
                resultCallback.Call("{\"s\":1,\"v\":{}}");
            }
        }

        private void CreatePopupResultCallback(string arg, NativeInteropCallbackManager.ICallback resultCallback)
        {
            using (createPopupResultCallbackHandle)
            {
                // The creation result carries no useful value on success, so it is parsed as a
                // plain object and only the status is checked.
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
    /// Native creation callback shared by all popups from this factory; it is released in Dispose.
    /// </summary>
    private NativeInteropCallbackManager.ICallback createPopupCallback;

    public NativeInteropPurchaseConfirmationPopupFactory(int createPurchaseConfirmationPopupCallbackId)
    {
        createPopupCallback = NativeInteropCallbackManager.GetCallbackById(createPurchaseConfirmationPopupCallbackId);
    }

    public IPurchaseConfirmationPopup CreatePopup(CoroutineManager coroutineManager, string productName, string productId, string productPriceStr)
    {
        return new PurchaseConfirmationPopup(this, coroutineManager, productName, productId, productPriceStr);
    }

    public void Dispose()
    {
        createPopupCallback.Dispose();
    }

    /// <summary>
    /// Sends product name, id, price string and both callback ids as one JSON object to the native
    /// side.
    /// </summary>
    private void CreatePopupInternal(string productName, string productId, string productPriceStr, int onDismissCallbackId, int resultCallbackId)
    {
        CreatePopupCallbackArgs args = new CreatePopupCallbackArgs(productName, productId, productPriceStr, onDismissCallbackId, resultCallbackId);
        string argsJsonStr = JsonMapper.ToJson(args);
        createPopupCallback.Call(argsJsonStr);
    }
}
