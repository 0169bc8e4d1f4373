using System;
using System.Runtime.CompilerServices;

/// <summary>
/// This exception denotes that a book download operation was cancelled because the book engine used was not supported.
/// For this exception to be thrown there must have been:
/// 
/// * A book download operation was performed.
/// * The download ended up getting performed via a downloaded zip file.
/// * No exceptions during download or unzip.
/// * The phase to detect which book engine was not supported was detected.
/// </summary>
public class DownloadBookEngineNotSupportedException : DownloadException
{
		/// <summary>
		/// Carries the book id and revision type so the caller can tell which book and variant had
		/// the unsupported engine.
		/// </summary>
		public DownloadBookEngineNotSupportedException (string message, String bookId, BookRevisionType type) 
		: base (message, bookId, type)
		{
		}

		/// <summary>
		/// Same as above, with the underlying error kept as the inner exception.
		/// </summary>
		public DownloadBookEngineNotSupportedException (string message, String bookId, BookRevisionType type, Exception innerException)
		: base (message, bookId, type, innerException)
		{
		}
}
