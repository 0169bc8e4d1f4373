/*
 * Holds one book revision: server details such as the revision number, release data, API version,
 * zip sizes, device category and platform, plus local state such as media state, download
 * progress, file locations, read count and download start time. setFromReturnValue fills only the
 * server fields and stores the book engine as a raw string, leaving the parsed
 * bookVariantBookEngine null. The copy constructor carries over most fields but also sets
 * bookVariantBookEngine to null, keeping only the string form.
 */
using System;

public class RDRevision
{
	// Notice data
	public string revisionId;
	public int revisionNumber;
	public string revisionString;
	public DateTime releaseDate;
	public string releaseNotes;
	public int bookApiVersion;
	public int sizeOfZip;
	public int sizeOfInstalledZip;

	public EnumTypes.BookVariantDeviceCategory bookVariantDeviceCategory;
	public EnumTypes.BookVariantPlatform bookVariantPlatform;

	// Additional implementation specific data
	public MediaState mediaState;
	public int downloadProgress;
	public DateTime lastOpenedTime;
	public string zippedFileLocation;
	public string unzippedFileLocation;
	public string personalizationFileLocation;
	public int bookReadCount;
	
	public EnumTypes.BookVariantBookEngine? bookVariantBookEngine;
	public string bookVariantBookEngineString;
	
	public DateTime startDownloadTime;

	public RDRevision () {}
	public RDRevision (RDRevision revision)
	{
		revisionId = revision.revisionId;
		revisionNumber = revision.revisionNumber;
		revisionString = revision.revisionString;
		releaseDate = revision.releaseDate;
		releaseNotes = revision.releaseNotes;
		bookApiVersion = revision.bookApiVersion;
		sizeOfZip = revision.sizeOfZip;
		sizeOfInstalledZip = revision.sizeOfInstalledZip;

		bookVariantDeviceCategory = revision.bookVariantDeviceCategory;

		mediaState = revision.mediaState;
		downloadProgress = revision.downloadProgress;
		lastOpenedTime = revision.lastOpenedTime;
		zippedFileLocation = revision.zippedFileLocation;
		unzippedFileLocation = revision.unzippedFileLocation;

		bookReadCount = revision.bookReadCount;

		bookVariantBookEngine = null;

		startDownloadTime = revision.startDownloadTime;
		bookVariantBookEngineString = revision.bookVariantBookEngineString;
	}
	
	/// <summary>
	/// Local fields such as mediaState, downloadProgress and the file locations are not assigned
	/// here, so refreshing an installed revision keeps its local state.
	/// </summary>
	public void setFromReturnValue(ReaderServerApiGetBookDetailsReturnValueBookRevisionDetails retVal)
	{
		revisionId = retVal.revisionId;
		revisionNumber = retVal.revisionNumber;
		revisionString = retVal.revisionString;
		releaseDate = retVal.releaseDate;
		releaseNotes = retVal.releaseNotes;
		bookApiVersion = retVal.bookApiVersion;
		sizeOfZip = retVal.sizeOfZip;
		sizeOfInstalledZip = retVal.sizeOfInstalledZip;

		bookVariantDeviceCategory = retVal.bookVariantDeviceCategory;
		bookVariantPlatform = retVal.bookVariantPlatform;

		// The enum is cleared on every refresh, so bookVariantBookEngineString holds the only copy
		// of the engine value received.
		bookVariantBookEngine = null;
		bookVariantBookEngineString = retVal.bookVariantBookEngine;
	}
}
