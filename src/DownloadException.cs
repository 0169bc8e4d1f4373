using System;
using System.Security.Permissions;

/// <summary>
/// Base type for every download failure; each one carries the book id and revision type that was
/// being downloaded.
/// </summary>
public class DownloadException : ApplicationException
{ 
	public string bookId { get; private set; }
	public BookRevisionType type { get; private set; }

	public DownloadException(string message, string bookId, BookRevisionType type) : base(message) {
		this.bookId = bookId;
		this.type = type;
	}

	public DownloadException(string message, string bookId , BookRevisionType type , Exception innerException) : base(message, innerException) {
		this.bookId = bookId;
		this.type = type;
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if connection attempt to Reader Download Server failed.
public class DownloadReaderServerConnectionException : DownloadException { 
	public DownloadReaderServerConnectionException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}

	public DownloadReaderServerConnectionException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}



// NOTE: Point of Engineered Failure
//       Download will fail with this exception if App attempts to use API version that Reader Download Server no longer supports.
public class DownloadServerApiVersionNoLongerSupportedException : DownloadException { 
	public DownloadServerApiVersionNoLongerSupportedException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadServerApiVersionNoLongerSupportedException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if Reader Download Server encountered issue in the request the server received.
public class DownloadServerDownForMaintenanceException : DownloadException { 
	public DownloadServerDownForMaintenanceException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadServerDownForMaintenanceException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if Reader Download Server received invalid user session.
//       Example: User's session has expired, and user logged out from different client.
public class DownloadBadUserSessionException : DownloadException { 
	public DownloadBadUserSessionException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadBadUserSessionException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if Reader Download Server failed to find book and user account data.
//       Example: Server has encountered invalid account when user library was updated
public class DownloadBadUserAccountException : DownloadException { 
	public DownloadBadUserAccountException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadBadUserAccountException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if book contents file transfer failed.
public class DownloadFailedToDownloadException : DownloadException { 
	public DownloadFailedToDownloadException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadFailedToDownloadException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if book contents file unzip process failed.
public class DownloadFailedToUnzipException : DownloadException { 
	public DownloadFailedToUnzipException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadFailedToUnzipException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Book/Revision requested for download is not available in local device.
public class DownloadBookRevisionNotAvailableException : DownloadException { 
	public DownloadBookRevisionNotAvailableException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadBookRevisionNotAvailableException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if operations pertaining to local storage or Core Data failed.
public class DownloadFailedToOperateException : DownloadException { 
	public DownloadFailedToOperateException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadFailedToOperateException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//       Download will fail with this exception if locally installed book engine is outdated.
//       Suggested Action: User should update the app.
public class DownloadBookEngineOutdatedException : DownloadException { 
	public DownloadBookEngineOutdatedException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public DownloadBookEngineOutdatedException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}
