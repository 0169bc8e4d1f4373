/*
 * Translates ReaderServerApiException values into NativeInteropError records once they are
 * registered with NativeInteropExceptionTranslator. Errors the server reported keep the
 * "ReaderServerApiError" domain and the server's own error code. Other failures get the
 * "ReaderServerCallError" domain and a connection, low-level or unknown code. The request details
 * shared by the base type are then copied into extraInfo.
 */
using System;

public static class NativeInteropReaderApiCallExceptionTraslatorFunc
{
    public static void RegisterReaderApiCallExceptionTranslatorFunc()
    {
        NativeInteropExceptionTranslator.RegisterExceptionTranslatorFunc(typeof(ReaderServerApiException), TranslateReaderApiCallException);
    }

    public static NativeInteropError TranslateReaderApiCallException(Exception e)
    {
        NativeInteropError error = new NativeInteropError("ReaderServerApiError", "UNKNOWN_ERROR", e.Message);
        // For example, a ReaderServerApiErrorException with ErrorCode 42 yields domain
        // "ReaderServerApiError", code "42" and its ErrorMessage in extraInfo.
        if (e is ReaderServerApiErrorException)
        {
            ReaderServerApiErrorException serverApiErrorException = (ReaderServerApiErrorException) e;
            error.domain = "ReaderServerApiError";
            error.code = serverApiErrorException.ErrorCode.ToString();
            error.extraInfo["ErrorMessage"] = serverApiErrorException.ErrorMessage;
        }
        else
        {
            error.domain = "ReaderServerCallError";
            error.code = "UNKNOWN_ERROR";
            // Connection and low-level failures are checked in order, and the first match sets the
            // code.
            if (e is ReaderServerApiServerConnectionException)
            {
                error.code = "SERVER_CONNECTION_ERROR";
            }
            else if (e is LowLevelReaderServerApiException)
            {
                error.code = "LOW_LEVEL_API_ERROR";
            }
        }
        NativeInteropExceptionTranslationUtils.AddCauseToError(error, e);
        // The cast assumes the registration above, which is for ReaderServerApiException, so these
        // base-type fields are copied for every subtype.
        ReaderServerApiException readerServerApiException = (ReaderServerApiException) e;
        error.extraInfo["ServerUrl"] = readerServerApiException.ServerUrl;
        error.extraInfo["ApiVersion"] = readerServerApiException.ApiVersion;
        error.extraInfo["ApiCallName"] = readerServerApiException.ApiCallName;
        error.extraInfo["Parameters"] = readerServerApiException.Parameters;
        NativeInteropExceptionTranslationUtils.AddBasicDebugInfoToError(error, e);
        return error;
    }
}
