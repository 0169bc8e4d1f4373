/*
 * Holds a book list's catalogue details and the ids of the books it contains. setFromReturnValue
 * fills it from a server book-list result, and the copy constructor copies another RDBookList,
 * giving the copy its own bookIds and screenshotUrls arrays. setFromReturnValue does not touch
 * currentlyOwned, so that flag keeps its previous value across a refresh.
 */
using System;

public class RDBookList
{
	public RDBookList () {}
	public RDBookList (RDBookList bookList)
	{
		bookListId = bookList.bookListId;

		// Both source arrays must be non-null; copying their elements means edits to one list's
		// ids leave the other's unchanged.
		bookIds = new string[bookList.bookIds.Length];
		Array.Copy(bookList.bookIds, bookIds, bookList.bookIds.Length);

		name = bookList.name;
		shortDescription = bookList.shortDescription;
		longDescription = bookList.longDescription;
		smallThumbnailUrl = bookList.smallThumbnailUrl;
		largeThumbnailUrl = bookList.largeThumbnailUrl;
		coverflowImageUrl = bookList.coverflowImageUrl;

		screenshotUrls = new string[bookList.screenshotUrls.Length];
		Array.Copy(bookList.screenshotUrls, screenshotUrls, bookList.screenshotUrls.Length);

		releaseDate = bookList.releaseDate;
		lastModifiedTime = bookList.lastModifiedTime;
		currentlyOwned = bookList.currentlyOwned;
		ageCategory = bookList.ageCategory;
	}

	public void setFromReturnValue(ReaderServerApiGetBookListDetailsReturnValueBookListDetail retVal)
	{
		bookListId = retVal.bookListId;
		// ToArray makes a fresh array from the result's collection.
		bookIds = retVal.bookIds.ToArray();
		name = retVal.name;
		shortDescription = retVal.shortDescription;
		longDescription = retVal.longDescription;
		smallThumbnailUrl = retVal.smallThumbnailUrl;
		largeThumbnailUrl = retVal.largeThumbnailUrl;
		coverflowImageUrl = retVal.coverflowImageUrl;
		screenshotUrls = retVal.screenshotUrls.ToArray();
		releaseDate = retVal.releaseDate;
		lastModifiedTime = retVal.lastModifiedTime;
		ageCategory = retVal.ageCategory;
	}

	// Notice data
	public string bookListId;
	public string[] bookIds;
	public string name;
	public string shortDescription;
	public string longDescription;
	public string smallThumbnailUrl;
	public string largeThumbnailUrl;
	public string coverflowImageUrl;
	public string[] screenshotUrls;
	public DateTime releaseDate;
	public bool currentlyOwned;
	public DateTime lastModifiedTime;

	public EnumTypes.AgeCategory? ageCategory;
}
