/*
 * Holds one book's catalogue details, ownership and free flags, the reading and interactivity
 * levels taken from its tags, and six revision slots. setFromReturnValue fills it from a server
 * book-details result. The copy constructor deep-copies another RDBook: the copy gets its own
 * screenshot array and new RDRevision objects, so changing the copy's revisions leaves the source
 * unchanged. setFromReturnValue sets only the latest full and sample revisions, so the installed
 * and installing slots, currentlyOwned, subscriptionId and isFreeBook keep their earlier values.
 */
using System;
using System.Linq;

public class RDBook
{
	// Notice data
	public string bookId;
	public string name;
	public string shortDescription;
	public string longDescription;
	public string smallThumbnailUrl;
	public string largeThumbnailUrl;
	public string coverflowImageUrl;
	public string[] screenshotUrls;
	public DateTime releaseDate;
	public DateTime lastModifiedTime;

	public bool currentlyOwned;

	public string subscriptionId;
	public EnumTypes.AgeCategory? ageCategory;
	public ReadingLevel? readingLevel;
	public InteractivityLevel? interactivityLevel;
	public string tags;

	public RDRevision latestFullRevision;
	public RDRevision latestSampleRevision;
	public RDRevision installedFullRevision;
	public RDRevision installedSampleRevision;
	public RDRevision installingFullRevision;
	public RDRevision installingSampleRevision;
	/// <summary>
	/// Starts true for a new book; setFromReturnValue never changes it, so only the copy
	/// constructor or outside code can set it.
	/// </summary>
	public bool isFreeBook = true;

	public RDBook () {}
	public RDBook (RDBook book)
	{
		bookId = book.bookId;
		name = book.name;
		shortDescription = book.shortDescription;
		longDescription = book.longDescription;
		smallThumbnailUrl = book.smallThumbnailUrl;
		largeThumbnailUrl = book.largeThumbnailUrl;
		coverflowImageUrl = book.coverflowImageUrl;

		// The source must have a non-null screenshot array; copying its elements rather than the
		// reference keeps the two books' lists independent.
		screenshotUrls = new string[book.screenshotUrls.Length];
		Array.Copy(book.screenshotUrls, screenshotUrls, book.screenshotUrls.Length);

		releaseDate = book.releaseDate;
		lastModifiedTime = book.lastModifiedTime;
		currentlyOwned = book.currentlyOwned;
		isFreeBook = book.isFreeBook;

		subscriptionId = book.subscriptionId;
		ageCategory = book.ageCategory;
		
		readingLevel = book.readingLevel;
		interactivityLevel = book.interactivityLevel;
		tags = book.tags;
		
		// Each non-null revision is cloned through RDRevision's copy constructor, and each null
		// slot stays null.
		if (book.latestFullRevision != null) {
			latestFullRevision = new RDRevision(book.latestFullRevision);
		} else {
			latestFullRevision = null;
		}
		
		if (book.latestSampleRevision != null) {
			latestSampleRevision = new RDRevision(book.latestSampleRevision);
		} else {
			latestSampleRevision = null;
		}
		
		if (book.installedFullRevision != null) {
			installedFullRevision = new RDRevision(book.installedFullRevision);
		} else {
			installedFullRevision = null;
		}
		
		if (book.installedSampleRevision != null) {
			installedSampleRevision = new RDRevision(book.installedSampleRevision);
		} else {
			installedSampleRevision = null;
		}
		
		if (book.installingFullRevision != null) {
			installingFullRevision = new RDRevision(book.installingFullRevision);
		} else {
			installingFullRevision = null;
		}
		
		if (book.installingSampleRevision != null) {
			installingSampleRevision = new RDRevision(book.installingSampleRevision);
		} else {
			installingSampleRevision = null;
		}
	}

	public void setFromReturnValue(ReaderServerApiGetBookDetailsReturnValueBookDetails retVal)
	{
		bookId = retVal.bookId;
		name = retVal.name;
		shortDescription = retVal.shortDescription;
		longDescription = retVal.longDescription;
		smallThumbnailUrl = retVal.smallThumbnailUrl;
		largeThumbnailUrl = retVal.largeThumbnailUrl;
		coverflowImageUrl = retVal.coverflowImageUrl;
		// ToArray builds a new array from the result's collection and throws if that collection is
		// null.
		screenshotUrls = retVal.screenshotUrls.ToArray();
		releaseDate = retVal.releaseDate;
		lastModifiedTime = retVal.lastModifiedTime;
		ageCategory = retVal.ageCategory;

		// Both levels come from the same raw tag string: tags "READING_LEVEL_2,
		// INTERACTIVITY_LEVEL_1" give READING_LEVEL_2 and INTERACTIVITY_LEVEL_1, and null tags
		// give both NONE values.
		readingLevel = ReadingLevelHelper.getReadingLevelFromTags(retVal.tags);
		interactivityLevel = InteractivityLevelHelper.getInteractivityLevelFromTags(retVal.tags);
		tags = retVal.tags;
		
		// When the result has no revision, the slot is cleared, so a stale latest revision is not
		// kept.
		if (retVal.latestFullRevision != null) {
			latestFullRevision = new RDRevision();
			latestFullRevision.setFromReturnValue (retVal.latestFullRevision);
		} else {
			latestFullRevision = null;
		}
		
		if (retVal.latestSampleRevision != null) {
			latestSampleRevision = new RDRevision();
			latestSampleRevision.setFromReturnValue (retVal.latestSampleRevision);
		} else {
			latestSampleRevision = null;
		}
	}

}
