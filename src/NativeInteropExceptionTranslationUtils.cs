using System;

/// <summary>
/// Utility methods used to convert native-interop exceptions into native-interop error objects.
/// </summary>
public static class NativeInteropExceptionTranslationUtils
{
	/// <summary>
	/// Adds the exception that caused an exception to a native-interop error object.
	/// </summary>
	/// <param name="error">The native-interop error object.</param>
	/// <param name="e">The native-interop exception.</param>
	public static void AddCauseToError( NativeInteropError error , Exception e )
	{
		// An exception with no inner exception leaves the chain empty, so native code sees a null
		// cause.
		if ( e.InnerException == null )
		{
			error.cause = null;
		}
		else
		{
			error.cause = NativeInteropExceptionTranslator.TranslateException( e.InnerException );
		}
	}

	/// <summary>
	/// Adds basic debug information to a native-interop error object that is relevant to any C# exception.
	/// </summary>
	/// <param name="error">The native-interop error object.</param>
	/// <param name="e">The native-interop exception.  This can be any kind of exception - it does not have to be an I/O exception type.</param>
	public static void AddBasicDebugInfoToError( NativeInteropError error , Exception e )
	{
		// All three keys are overwritten, so calling this more than once keeps only the last
		// values.
		error.debugInfo[ "OriginalExceptionClass" ] = e.GetType().FullName;
		error.debugInfo[ "OriginalExceptionString" ] = e.ToString();
		// StackTrace is null for an exception that was created but never thrown, so "N/A" stands
		// in for it.
		if ( e.StackTrace == null )
		{
			error.debugInfo[ "OriginalExceptionStackTrace" ] = "N/A";
		}
		else
		{
			error.debugInfo[ "OriginalExceptionStackTrace" ] = e.StackTrace;
		}
	}
}
