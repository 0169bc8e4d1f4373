using System;
using System.Security.Permissions;

/// <summary>
/// Base type for every launch failure; each one carries the book id and revision type that failed.
/// </summary>
public class BookLaunchException : ApplicationException
{ 
	public string bookId { get; private set; }
	public BookRevisionType type { get; private set; }

	public BookLaunchException(string message, string bookId, BookRevisionType type) : base(message) {
		this.bookId = bookId;
		this.type = type;
	}

	public BookLaunchException(string message, string bookId , BookRevisionType type , Exception innerException) : base(message, innerException) {
		this.bookId = bookId;
		this.type = type;
	}
}

// NOTE: Point of Engineered Failure
//		 Book Engine will fail with this exception, if the requested book and revision type is not installed.
public class BookLaunchBookRevisionNotAvailableException : BookLaunchException { 
	public BookLaunchBookRevisionNotAvailableException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public BookLaunchBookRevisionNotAvailableException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//		 Book Engine will fail with this exception, if any of the book operations failed such as :
//		 1. Requested book/revision is not fully downloaded
//		 2. Book Engine encounters unrecognized data format version
public class BookLaunchFailedToOperateException : BookLaunchException { 
	public BookLaunchFailedToOperateException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public BookLaunchFailedToOperateException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//		 Book Engine will fail with this exception, if book engine it self is oudated.
public class BookLaunchBookEngineOutdatedException : BookLaunchException { 
	public BookLaunchBookEngineOutdatedException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public BookLaunchBookEngineOutdatedException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}

// NOTE: Point of Engineered Failure
//		 Book Engine will fail with this exception, if book revision is outdated
//       App needs to redownload the book revision
public class BookLaunchBookRevisionOutdatedException : BookLaunchException { 
	public BookLaunchBookRevisionOutdatedException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public BookLaunchBookRevisionOutdatedException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}	
}

// NOTE: Point of Engineered Failure
//		 Book Engine will fail with this exception, if it does not support the requested data format version.
public class BookLaunchBookEngineNotSupportedException : BookLaunchException { 
	public BookLaunchBookEngineNotSupportedException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public BookLaunchBookEngineNotSupportedException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}	
}

// NOTE: Point of Engineered Failure
//		 If a book is already launched in the Book Engine, BookLauncher class will fail with this exception if an attempt to launch another book is made.
public class BookLaunchMultipleBookLaunchException : BookLaunchException { 
	public BookLaunchMultipleBookLaunchException(string message, string bookId, BookRevisionType type) : base(message, bookId, type) {
	}
	
	public BookLaunchMultipleBookLaunchException(string message, string bookId , BookRevisionType type, Exception innerException) : base(message, bookId, type, innerException) {
	}
}
