/*
 * Turns any exception into a NativeInteropError for the native side. Registering
 * TranslateIosException under typeof(Exception) gives it to NativeInteropExceptionTranslator. Each
 * translation starts from a generic internal-failure error, narrows the code by iOS book-engine
 * exception subtype, then adds cause and debug details.
 */
using System;

public static class NativeInteropIosExceptionTraslatorFunc
{
    public static void RegisterIosExceptionTranslatorFunc()
    {
        NativeInteropExceptionTranslator.RegisterExceptionTranslatorFunc(typeof(Exception), TranslateIosException);
    }

    public static NativeInteropError TranslateIosException(Exception e)
    {
        // The domain stays fixed, and "INTERNAL_FAILURE" remains only when e matches none of the
        // five subtypes checked below.
        NativeInteropError error = new NativeInteropError("UNITY_BOOK_ENGINE_ERROR", "INTERNAL_FAILURE", e.Message);
        // The checks run in order and stop at the first match, so if one of these types derives
        // from another, the one listed earlier wins.
        if (e is IosBookEngineUnrecognizedEngineNameException)
        {
            error.code = "UNRECOGNIZED_ENGINE_NAME";
        }
        else if (e is IosBookEngineUnsupportedEngineVersionException)
        {
            error.code = "UNSUPPORTED_ENGINE_VERSION";
        }
        else if (e is IosBookEngineEngineManagerBusyException)
        {
            error.code = "ENGINE_MANAGER_BUSY";
        }
        else if (e is IosBookEngineEngineOperationFailedException)
        {
            error.code = "ENGINE_OPERATION_FAILED";
        }
        else if (e is IosBookEngineEngineOperationCanceledException)
        {
            error.code = "OPERATION_CANCELLED";
        }
        NativeInteropExceptionTranslationUtils.AddCauseToError(error, e);
        NativeInteropExceptionTranslationUtils.AddBasicDebugInfoToError(error, e);
        return error;
    }
}
