/// <summary>
/// Turns a BookLaunchException into a NativeInteropError in the "BookLaunchError" domain. The error
/// code comes from the exception's concrete subtype, with UNKNOWN_ERROR kept when none of the
/// listed subtypes match. The cause, the book id, the launch type as text and basic debug info are
/// then added. Registration binds the translator to BookLaunchException.
/// </summary>
public static class NativeInteropBookLaunchExceptionTranslatorFunc {

    public static void RegisterBookLaunchExceptionTranslatorFunc() {
        NativeInteropExceptionTranslator.RegisterExceptionTranslatorFunc(typeof(BookLaunchException), NativeInteropBookLaunchExceptionTranslatorFunc.TranslateBookLaunchException);
    }

    public static NativeInteropError TranslateBookLaunchException(System.Exception e) {
        NativeInteropError error = new NativeInteropError("BookLaunchError", "UNKNOWN_ERROR", e.Message);

        // The tests run in order and the first match wins, so if one listed subtype derives from
        // another, the earlier test decides the code.
        if (e is BookLaunchBookRevisionNotAvailableException) {
            error.code = "BOOK_REVISION_NOT_AVAILABLE_ERROR";
        }
        else if (e is BookLaunchFailedToOperateException) {
            error.code = "FAILED_TO_OPERATE_ERROR";
        }
        else if (e is BookLaunchBookEngineOutdatedException) {
            error.code = "BOOK_ENGINE_OUTDATED_ERROR";
        }
        else if (e is BookLaunchBookRevisionOutdatedException) {
            error.code = "BOOK_REVISION_OUTDATED_ERROR";
        }
        else if (e is BookLaunchBookEngineNotSupportedException) {
            error.code = "BOOK_ENGINE_NOT_SUPPORTED_ERROR";
        }
        else if (e is BookLaunchMultipleBookLaunchException) {
            error.code = "MULTIPLE_BOOK_LAUNCH_ERROR";
        }

        NativeInteropExceptionTranslationUtils.AddCauseToError(error, e);

        // The cast reads bookId and type; an argument that is not a BookLaunchException makes it
        // throw InvalidCastException, after the code has already been chosen.
        BookLaunchException ble = (BookLaunchException)e;
        error.extraInfo["bookId"] = ble.bookId;
        error.extraInfo["type"] = ble.type.ToString();
        NativeInteropExceptionTranslationUtils.AddBasicDebugInfoToError(error, e);

        return error;
    }
}
