using System;

/// <summary>
/// Provides a method for converting Zenith download exceptions into native-interop error objects.
/// </summary>
public static class NativeInteropDownloadExceptionTraslatorFunc
{
	/// <summary>
	/// Registers the download exception translator function in the native-intereop exception translator.
	/// </summary>
	public static void RegisterDownloadExceptionTranslatorFunc()
	{
		NativeInteropExceptionTranslator.RegisterExceptionTranslatorFunc( typeof(DownloadException) , TranslateDownloadException );
	}

	/// <summary>
	/// Converts a download exception to a native-interop error object.
	/// </summary>
	/// <returns>The native-interop error representation of the exception.</returns>
	/// <param name="e">The download exception.</param>
	public static NativeInteropError TranslateDownloadException( Exception e )
	{
		// The code defaults to UNKNOWN_ERROR, so a DownloadException subtype that is not listed
		// below still translates, using its message.
		NativeInteropError error = new NativeInteropError( "DownloadError" , "UNKNOWN_ERROR" , e.Message );


		// Set the error code from the exception type
		#region
		if ( e is DownloadReaderServerConnectionException )
		{
			// The subtypes are tested in this order and the first match wins. A type that derives
			// from another listed subtype must come before its base, or it gets the base's code.
			error.code = "SERVER_CONNECTION_ERROR";
		}
		else if ( e is DownloadServerApiVersionNoLongerSupportedException )
		{
			error.code = "SERVER_API_VERSION_NO_LONGER_SUPPORTED_ERROR";
		}
		else if ( e is DownloadServerDownForMaintenanceException )
		{
			error.code = "SERVER_DOWN_FOR_MAINTENANCE_ERROR";			
		}
		else if ( e is DownloadBadUserSessionException )
		{
			error.code = "BAD_USER_SESSION_ERROR";
		}
		else if ( e is DownloadBadUserAccountException )
		{
			error.code = "BAD_USER_ACCOUNT_ERROR";
		}
		else if ( e is DownloadFailedToDownloadException )
		{
			error.code = "FAILED_TO_DOWNLOAD_ERROR";
		}
		else if ( e is DownloadFailedToUnzipException )
		{
			error.code = "FAILED_TO_UNZIP_ERROR";
		}
		else if ( e is DownloadBookRevisionNotAvailableException )
		{
			error.code = "BOOK_REVISION_NOT_AVAILABLE_ERROR";
		}
		else if ( e is DownloadFailedToOperateException )
		{
			error.code = "FAILED_TO_OPERATE_ERROR";
		}
		else if ( e is DownloadBookEngineOutdatedException )
		{
			error.code = "BOOK_ENGINE_OUTDATED_ERROR";
		}
		else if ( e is DownloadBookRevisionOutdatedException )
		{
			error.code = "BOOK_REVISION_OUTDATED_ERROR";
		}
		else if ( e is DownloadBookEngineNotSupportedException )
		{
			error.code = "BOOK_ENGINE_NOT_SUPPORTED_ERROR";
		}
		#endregion


		// Add download exception-specific logic to the error object now
		NativeInteropExceptionTranslationUtils.AddCauseToError( error , e );
		// This cast assumes the function is reached only through its registration for
		// DownloadException. Passing any other exception type throws InvalidCastException.
		DownloadException downloadException = (DownloadException) e;
		error.extraInfo[ "bookId" ] = downloadException.bookId;
		error.extraInfo[ "type" ] = downloadException.type.ToString();



		// Add basic debug information - this logic is the same for all C# exceptions, so we've used a utility
		// method for it
		NativeInteropExceptionTranslationUtils.AddBasicDebugInfoToError( error , e );


		// Conversion succeeded
		return error;
	}
}
