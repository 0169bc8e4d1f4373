using System;
using System.Runtime.CompilerServices;

/// <summary>
/// This exception denotes that a book download operation was cancelled because the book revision version being
/// downloaded is outdated by the time the server API could be contacted to perform final verification.
/// For this exception to be thrown there must have been:
/// 
/// * A book download operation was performed.
/// * The download ended up getting performed via a downloaded zip file.
/// * No exceptions during download or unzip.
/// * The phase to validate if the book revision version is the latest version from the server API.
/// * The server API request resulted in the latest version being not that of the downloaded book revision version.
/// </summary>
public  class DownloadBookRevisionOutdatedException : DownloadException
{     
		/// <summary>
		/// Both constructors only forward to DownloadException, so the book id and revision type
		/// travel with the error for whoever catches it.
		/// </summary>
		public DownloadBookRevisionOutdatedException (string message, String bookId, BookRevisionType type) 
		: base (message, bookId, type)
		{
			
		}

		/// <summary>
		/// Keeps the failure from the verification phase as the inner exception so its cause is not
		/// lost.
		/// </summary>
		public DownloadBookRevisionOutdatedException (string message, String bookId, BookRevisionType type, Exception innerException)
		: base (message, bookId, type, innerException)
		{	
		}
}
