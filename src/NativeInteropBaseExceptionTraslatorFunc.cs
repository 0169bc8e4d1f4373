/// <summary>
/// Turns any System.Exception into a NativeInteropError in the "General" domain with code
/// UNKNOWN_ERROR and the exception's message, then adds its cause and basic debug info;
/// registration binds it to System.Exception.
/// </summary>
public static class NativeInteropBaseExceptionTraslatorFunc {

    public static void RegisterBaseExceptionTranslatorFunc() {
        NativeInteropExceptionTranslator.RegisterExceptionTranslatorFunc(typeof(System.Exception), NativeInteropBaseExceptionTraslatorFunc.TranslateBaseException);
    }

    public static NativeInteropError TranslateBaseException(System.Exception e) {                      

       NativeInteropError error = new NativeInteropError("General", "UNKNOWN_ERROR", e.Message);
		NativeInteropExceptionTranslationUtils.AddCauseToError(error, e);
        NativeInteropExceptionTranslationUtils.AddBasicDebugInfoToError(error, e);
        return error;
    }
}
