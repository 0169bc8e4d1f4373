/*
 * Translates PurchaseException and its subtypes into NativeInteropError values. The registration
 * ties TranslatePurchaseException to typeof(PurchaseException) in
 * NativeInteropExceptionTranslator. The code starts as "UNKNOWN_ERROR" and is replaced by the
 * first matching subtype. Product, purchase and operation details from the exception are copied
 * into extraInfo.
 */
using LitJson;
using System;

public static class NativeInteropPurchaseExceptionTraslatorFunc
{
    public static void RegisterPurchaseExceptionTranslatorFunc()
    {
        NativeInteropExceptionTranslator.RegisterExceptionTranslatorFunc(typeof(PurchaseException), TranslatePurchaseException);
    }

    public static NativeInteropError TranslatePurchaseException(Exception e)
    {
        NativeInteropError error = new NativeInteropError("PurchaseError", "UNKNOWN_ERROR", e.Message);
        // The checks stop at the first match, so their order decides the code if any of these
        // types derives from another.
        if (e is PurchaseReaderServerConnectionException)
        {
            error.code = "SERVER_CONNECTION_ERROR";
        }
        else if (e is PurchaseServerApiVersionNoLongerSupportedException)
        {
            error.code = "SERVER_API_VERSION_NO_LONGER_SUPPORTED_ERROR";
        }
        else if (e is PurchaseServerDownForMaintenanceException)
        {
            error.code = "SERVER_DOWN_FOR_MAINTENANCE_ERROR";
        }
        else if (e is PurchaseBadUserSessionException)
        {
            error.code = "BAD_USER_SESSION_ERROR";
        }
        else if (e is PurchaseBadUserAccountException)
        {
            error.code = "BAD_USER_ACCOUNT_ERROR";
        }
        else if (e is PurchasePurchaseInProgressException)
        {
            error.code = "PURCHASE_IN_PROGRESS_ERROR";
        }
        else if (e is PurchaseCanceledException)
        {
            error.code = "CANCELED_ERROR";
        }
        NativeInteropExceptionTranslationUtils.AddCauseToError(error, e);
        // The cast relies on this function being used only for PurchaseException, which the
        // registration above arranges. Product and Purchase are stored as JSON strings only when
        // non-null, while OperationType is recorded in every case.
        var purchaseException = (PurchaseException) e;
        if (purchaseException.Product != null) {
            error.extraInfo["Product"] = JsonMapper.ToJson(purchaseException.Product);
        }
        if (purchaseException.Purchase != null) {
            error.extraInfo["purchase"] = JsonMapper.ToJson(purchaseException.Purchase);
        }
        error.extraInfo["OperationType"] = purchaseException.OperationType.ToString();
        NativeInteropExceptionTranslationUtils.AddBasicDebugInfoToError(error, e);
        return error;
    }
}
