/*
 * Keeps, for each kind of reader data, the callbacks that want to hear when that data changes, and
 * calls them when a new value is sent. Some topics have one global value and keep a single
 * callback list. Products, product lists, library lists, books, marketing slots and revision
 * download progress are keyed by id, with one callback list per id. Registering rejects a callback
 * that is already registered (delegate equality, so the same method on the same object counts as a
 * duplicate) and, for every topic but download progress, calls it at once with the current value
 * read from the shared readerData. Send methods only forward the value they are given to the
 * matching callbacks in registration order; they neither read nor write readerData. A callback
 * must not register or unregister on the topic being sent, since changing a List inside its
 * foreach throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class ReaderDataChangedNotification
{
	/// <summary>
	/// Receives the whole list of ids for one display collection (short or long product list,
	/// library list, marketing slots, downloaded or update books); all six global display topics
	/// share this signature.
	/// </summary>
	public delegate void DisplayCollectionCallbackDelegate(List<string> list);
	public delegate void ProductListCallbackDelegate(RDProductList productList);
	public delegate void LibraryListCallbackDelegate(RDLibraryList libraryList);
	public delegate void ProductCallbackDelegate(RDProduct product);
	public delegate void BookCallbackDelegate(RDBook book);
	/// <summary>
	/// Receives only the download progress number of a revision, not the revision itself, so
	/// subscribers must remember which revision id they registered for.
	/// </summary>
	public delegate void BookRevisionDownloadProgressCallbackDelegate(int progress);
	public delegate void MarketingSlotCallbackDelegate(RDMarketingSlot marketingSlot);
	public delegate void OwnershipCallbackDelegate(RDOwnership ownership);
	/// <summary>
	/// At registration the second argument is filled from the user's email address, not a separate
	/// name field; see the register method.
	/// </summary>
	public delegate void UserInfoCallbackDelegate (string userId, string userName, string sessionId);
	public delegate void UserSettingCallbackDelegate (bool shouldAutoUpdate);
	/// <summary>
	/// The int is the position of the current server in readerData.serverDetailList when sent at
	/// registration; on send it is whatever the caller passes.
	/// </summary>
	public delegate void ServerSettingCallbackDelegate(int currentServerHost);
	public delegate void ReadingLevelFilterCallbackDelegate(List<ReadingLevel> readingLevelFilter);
	
	/// <summary>
	/// Source of the current values handed to each callback when it registers; the send methods
	/// never read it.
	/// </summary>
	private ReaderData readerData;
	
	/// <summary>
	/// Global topics use a plain list: order of registration is order of calls, and the duplicate
	/// check keeps each delegate at most once.
	/// </summary>
	private List<DisplayCollectionCallbackDelegate> displayShortProductListCollectionCallback = new List<DisplayCollectionCallbackDelegate>();
	private List<DisplayCollectionCallbackDelegate> displayLongProductListCollectionCallback = new List<DisplayCollectionCallbackDelegate>();
	
	/// <summary>
	/// Keyed topics map an entity id to its own callback list; an entry is created on the first
	/// registration for that id and stays in place when its list later becomes empty.
	/// </summary>
	private Dictionary<string, List<ProductListCallbackDelegate>> productListCallback = new Dictionary<string, List<ProductListCallbackDelegate>>();
	private Dictionary<string, List<ProductCallbackDelegate>> productCallback = new Dictionary<string, List<ProductCallbackDelegate>>();
	
	private List<DisplayCollectionCallbackDelegate> displayLibraryListCollectionCallback = new List<DisplayCollectionCallbackDelegate>();
	private Dictionary<string, List<LibraryListCallbackDelegate>> libraryListCallback = new Dictionary<string, List<LibraryListCallbackDelegate>>();
	
	private Dictionary<string, List<BookCallbackDelegate>> bookCallback = new Dictionary<string, List<BookCallbackDelegate>>();
	/// <summary>
	/// Keyed by revision id rather than book id, and unlike the other keyed topics its ids are not
	/// checked against readerData.
	/// </summary>
	private Dictionary<string, List<BookRevisionDownloadProgressCallbackDelegate>> bookRevisionDownloadProgressCallback = new Dictionary<string, List<BookRevisionDownloadProgressCallbackDelegate>>();
	
	private List<DisplayCollectionCallbackDelegate> displayMarketingSlotCollectionCallback = new List<DisplayCollectionCallbackDelegate>();
	private Dictionary<string, List<MarketingSlotCallbackDelegate>> marketingSlotCallback = new Dictionary<string, List<MarketingSlotCallbackDelegate>>();
	
	private List<DisplayCollectionCallbackDelegate> displayDownloadedBookCollectionCallback = new List<DisplayCollectionCallbackDelegate>();
	private List<DisplayCollectionCallbackDelegate> displayUpdateBookCollectionCallback = new List<DisplayCollectionCallbackDelegate>();
	
	private List<OwnershipCallbackDelegate> currentSubscriptionOwnershipCallback = new List<OwnershipCallbackDelegate>();
	
	private List<UserInfoCallbackDelegate> userInfoCallback = new List<UserInfoCallbackDelegate>();
	
	private List<UserSettingCallbackDelegate> userSettingCallback = new List<UserSettingCallbackDelegate>();
	
	private List<ServerSettingCallbackDelegate> serverSettingCallback = new List<ServerSettingCallbackDelegate>();
	
	private List<ReadingLevelFilterCallbackDelegate> readingLevelFilterCallback = new List<ReadingLevelFilterCallbackDelegate>();
	
	/// <summary>
	/// The register methods read current values through the stored readerData, so it must be
	/// non-null before any registration.
	/// </summary>
	public ReaderDataChangedNotification(ReaderData readerData)
	{
		this.readerData = readerData;
	}
	
	/// <summary>
	/// Adds a listener for the short product list display collection and primes it with the current
	/// collection.
	/// </summary>
	public void registerDisplayShortProductListCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// Contains compares delegates by target and method, so two separately created delegates
		// for the same instance method are treated as the same callback and the second one throws.
		if (displayShortProductListCollectionCallback.Contains(func))
		{
			throw new Exception("registerDisplayShortProductListCollectionChangedNotification: DisplayCollectionCallbackDelegate already exist in displayShortProductListCollectionCallback");
		}
		
		displayShortProductListCollectionCallback.Add(func);
		
		// The callback is added before this first call, so it is already registered while it runs
		// and stays registered if this call throws.
		func(readerData.displayShortProductListCollection);
	}
	
	public void unregisterDisplayShortProductListCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// List.Remove drops only the first equal delegate and returns false when none matches,
		// which is turned into an exception so an unbalanced unregister is reported rather than
		// ignored.
		if (!displayShortProductListCollectionCallback.Remove(func))
		{
			throw new Exception("unregisterDisplayShortProductListCollectionChangedNotification: DisplayCollectionCallbackDelegate is not found in displayShortProductListCollectionCallback");
		}
	}
	
	/// <summary>
	/// Forwards the given list unchanged; readerData.displayShortProductListCollection is not
	/// updated here, so the caller must keep it in step for later registrations to be primed
	/// correctly.
	/// </summary>
	public void sendDisplayShortProductListCollectionChangedNotification(List<string> displayShortProductListCollection)
	{
		// The list is serialized to JSON only for the log line, and this runs even when no
		// callbacks are registered.
		Debug.Log("sendDisplayShortProductListCollectionChangedNotification: " + JsonMapper.ToJson(displayShortProductListCollection));
		
		foreach (DisplayCollectionCallbackDelegate d in displayShortProductListCollectionCallback)
		{
			d(displayShortProductListCollection);
		}
	}

	/// <summary>
	/// Same pattern as the short list: duplicate check, add, then immediate call with
	/// readerData.displayLongProductListCollection.
	/// </summary>
	public void registerDisplayLongProductListCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		if (displayLongProductListCollectionCallback.Contains(func))
		{
			throw new Exception("registerDisplayLongProductListCollectionChangedNotification: DisplayCollectionCallbackDelegate already exist in displayLongProductListCollectionCallback");
		}
		
		displayLongProductListCollectionCallback.Add(func);
		
		func(readerData.displayLongProductListCollection);
	}
	
	/// <summary>
	/// Throws when the delegate was never registered or was already removed.
	/// </summary>
	public void unregisterDisplayLongProductListCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		if (!displayLongProductListCollectionCallback.Remove(func))
		{
			throw new Exception("unregisterDisplayLongProductListCollectionChangedNotification: DisplayCollectionCallbackDelegate is not found in displayLongProductListCollectionCallback");
		}
	}
	
	/// <summary>
	/// Calls every long-list listener with the same list instance, so a listener that changes the
	/// list affects the listeners after it.
	/// </summary>
	public void sendDisplayLongProductListCollectionChangedNotification(List<string> displayLongProductListCollection)
	{
		Debug.Log("sendDisplayLongProductListCollectionChangedNotification: " + JsonMapper.ToJson(displayLongProductListCollection));
		
		foreach (DisplayCollectionCallbackDelegate d in displayLongProductListCollectionCallback)
		{
			d(displayLongProductListCollection);
		}
	}
	
	// ------------------------------------------------------------------------

	public void registerDisplayLibraryListCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// Rejects a second registration of the same delegate for the library list display
		// collection.
		if (displayLibraryListCollectionCallback.Contains(func))
		{
			throw new Exception("registerDisplayLibraryListCollectionChangedNotification: DisplayCollectionCallbackDelegate already exist in displayLibraryListCollectionCallback");
		}
		
		displayLibraryListCollectionCallback.Add(func);
		
		// Primes the new listener with the library list collection currently held in readerData.
		func(readerData.displayLibraryListCollection);
	}
	
	public void unregisterDisplayLibraryListCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// Removal is by delegate equality, matching the duplicate check used at registration.
		if (!displayLibraryListCollectionCallback.Remove(func))
		{
			throw new Exception("unregisterDisplayLibraryListCollectionChangedNotification: DisplayCollectionCallbackDelegate is not found in displayLibraryListCollectionCallback");
		}
	}
	
	/// <summary>
	/// Forwards the given library list collection to each listener in registration order.
	/// </summary>
	public void sendDisplayLibraryListCollectionChangedNotification(List<string> displayLibraryListCollection)
	{
		Debug.Log("sendDisplayLibraryListCollectionChangedNotification: " + JsonMapper.ToJson(displayLibraryListCollection));
		
		foreach (DisplayCollectionCallbackDelegate d in displayLibraryListCollectionCallback)
		{
			d(displayLibraryListCollection);
		}
	}

	// ------------------------------------------------------------------------

	public void registerDisplayMarketingSlotCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// Rejects a second registration of the same delegate for the marketing slot display
		// collection.
		if (displayMarketingSlotCollectionCallback.Contains(func))
		{
			throw new Exception("registerDisplayMarketingSlotCollectionChangedNotification: DisplayCollectionCallbackDelegate already exist in displayMarketingSlotCollectionCallback");
		}
		
		displayMarketingSlotCollectionCallback.Add(func);
		
		// Primes the new listener with the marketing slot ids currently held in readerData.
		func(readerData.displayMarketingSlotCollection);
	}
	
	public void unregisterDisplayMarketingSlotCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// Throws when the delegate is not registered for the marketing slot display collection.
		if (!displayMarketingSlotCollectionCallback.Remove(func))
		{
			throw new Exception("unregisterDisplayMarketingSlotCollectionChangedNotification: DisplayCollectionCallbackDelegate is not found in displayMarketingSlotCollectionCallback");
		}
	}
	
	/// <summary>
	/// Forwards the given marketing slot collection to each listener in registration order.
	/// </summary>
	public void sendDisplayMarketingSlotCollectionChangedNotification(List<string> displayMarketingSlotCollection)
	{
		Debug.Log("sendDisplayMarketingSlotCollectionChangedNotification: " + JsonMapper.ToJson(displayMarketingSlotCollection));
		
		foreach (DisplayCollectionCallbackDelegate d in displayMarketingSlotCollectionCallback)
		{
			d(displayMarketingSlotCollection);
		}
	}

	// ------------------------------------------------------------------------

	public void registerDisplayDownloadedBookCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		if (displayDownloadedBookCollectionCallback.Contains(func))
		{
			// The exception text names the downloaded book list, while the list checked is
			// displayDownloadedBookCollectionCallback.
			throw new Exception("registerDownloadedBookListChangedNotification: DisplayCollectionCallbackDelegate already exist in displayDownloadedBookCollectionCallback");
		}
		
		displayDownloadedBookCollectionCallback.Add(func);
		
		// Primes the new listener with readerData.displayDownloadedBookCollection.
		func(readerData.displayDownloadedBookCollection);
	}
	
	public void unregisterDisplayDownloadedBookCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		if (!displayDownloadedBookCollectionCallback.Remove(func))
		{
			throw new Exception("unregisterDownloadedBookListChangedNotification: DisplayCollectionCallbackDelegate is not found in displayDownloadedBookCollectionCallback");
		}
	}
	
	/// <summary>
	/// The log line uses the shorter downloaded book list name rather than the method name.
	/// </summary>
	public void sendDisplayDownloadedBookCollectionChangedNotification(List<string> downloadedBookList)
	{
		Debug.Log("sendDownloadedBookListChangedNotification: " + JsonMapper.ToJson(downloadedBookList));
		
		foreach (DisplayCollectionCallbackDelegate d in displayDownloadedBookCollectionCallback)
		{
			d(downloadedBookList);
		}
	}

	// ------------------------------------------------------------------------

	public void registerDisplayUpdateBookCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		// Rejects a second registration of the same delegate for the update book collection.
		if (displayUpdateBookCollectionCallback.Contains(func))
		{
			throw new Exception("registerDisplayUpdateBookCollectionChangedNotification: DisplayCollectionCallbackDelegate already exist in displayUpdateBookCollectionCallback");
		}
		
		displayUpdateBookCollectionCallback.Add(func);
		
		// Primes the new listener with the book ids currently held in
		// readerData.displayUpdateBookCollection.
		func(readerData.displayUpdateBookCollection);
	}
	
	public void unregisterDisplayUpdateBookCollectionChangedNotification(DisplayCollectionCallbackDelegate func)
	{
		if (!displayUpdateBookCollectionCallback.Remove(func))
		{
			throw new Exception("unregisterDisplayUpdateBookCollectionChangedNotification: DisplayCollectionCallbackDelegate is not found in displayUpdateBookCollectionCallback");
		}
	}
	
	/// <summary>
	/// Forwards the given update book list to each listener in registration order.
	/// </summary>
	public void sendDisplayUpdateBookCollectionChangedNotification(List<string> updateBookList)
	{
		Debug.Log("sendDisplayUpdateBookCollectionChangedNotification: " + JsonMapper.ToJson(updateBookList));
		
		foreach (DisplayCollectionCallbackDelegate d in displayUpdateBookCollectionCallback)
		{
			d(updateBookList);
		}
	}

	// ------------------------------------------------------------------------

	public void registerProductListChangedNotification(string productListId, ProductListCallbackDelegate func)
	{
		// The product list must already exist in readerData, because it is needed for the
		// immediate first call.
		RDProductList productList;
		
		if (readerData.productListCollection.ContainsKey(productListId))
		{
			productList = readerData.productListCollection[productListId];
		}
		else
		{
			// Thrown before any callback list is touched, so a failed registration leaves no empty
			// entry behind for that id.
			throw new Exception("registerProductListChangedNotification: productListId does not exist in productListCollection");
		}
		
		
		List<ProductListCallbackDelegate> list;
		
		// TryGetValue avoids a second lookup; the new list is stored in the dictionary before the
		// duplicate check, so it stays even if that check throws.
		if (!productListCallback.TryGetValue(productListId, out list))
		{
			list = new List<ProductListCallbackDelegate>();
			productListCallback[productListId] = list;
		}
		
		// The duplicate check is per id: the same delegate may be registered under several product
		// list ids and is then called once for each.
		if (list.Contains(func))
		{
			throw new Exception("registerProductListChangedNotification: ProductListCallbackDelegate already exist in productListCallback");
		}
		
		list.Add(func);
		
		// Sends the product list object taken from readerData.productListCollection, not a copy
		// built here.
		func(productList);
	}
	
	public void unregisterProductListChangedNotification(string productListId, ProductListCallbackDelegate func)
	{
		List<ProductListCallbackDelegate> list;
		
		// TryGetValue leaves list null when the id has never been registered, so an unknown id and
		// an unknown delegate both reach the same exception.
		productListCallback.TryGetValue(productListId, out list);
		
		if (list == null || !list.Remove(func))
		{
			throw new Exception("unregisterProductListChangedNotification: ProductListCallbackDelegate is not found in productListCallback");
		}
	}
	
	/// <summary>
	/// productList must not be null, since its id is read for the log line and the lookup.
	/// </summary>
	public void sendProductListChangedNotification(RDProductList productList)
	{
		Debug.Log("sendProductListChangedNotification: " + productList.curatedProductListId);
		
		// Listeners are found by productList.curatedProductListId, so that field must equal the id
		// used at registration; e.g. registering under "p1" and sending a list whose
		// curatedProductListId is "p1" reaches the callback, while one with "p2" reaches nothing
		// if no one registered "p2".
		if (productListCallback.ContainsKey(productList.curatedProductListId))
		{
			List<ProductListCallbackDelegate> list = productListCallback[productList.curatedProductListId];
			
			foreach (ProductListCallbackDelegate d in list)
			{
				d(productList);
			}
		}
	}
	
	// ------------------------------------------------------------------------
	
	public void registerLibraryListChangedNotification(string libraryListId, LibraryListCallbackDelegate func)
	{
		// The library list must already exist in readerData.libraryListCollection for registration
		// to succeed.
		RDLibraryList libraryList;
		
		if (readerData.libraryListCollection.ContainsKey(libraryListId))
		{
			libraryList = readerData.libraryListCollection[libraryListId];
		}
		else
		{
			// Thrown before the callback dictionary is changed, so an unknown id leaves no entry.
			throw new Exception("registerLibraryListChangedNotification: libraryListId does not exist in libraryListCollection");
		}
		
		
		List<LibraryListCallbackDelegate> list;
		
		// Creates the per-id list on first registration for this library list id.
		if (!libraryListCallback.TryGetValue(libraryListId, out list))
		{
			list = new List<LibraryListCallbackDelegate>();
			libraryListCallback[libraryListId] = list;
		}
		
		if (list.Contains(func))
		{
			throw new Exception("registerLibraryListChangedNotification: LibraryListCallbackDelegate already exist in libraryListCallback");
		}
		
		list.Add(func);
		
		// Primes the listener with the library list object held in readerData.
		func(libraryList);
	}
	
	public void unregisterLibraryListChangedNotification(string libraryListId, LibraryListCallbackDelegate func)
	{
		List<LibraryListCallbackDelegate> list;
		
		// A missing id leaves list null, which the check below turns into the not-found exception.
		libraryListCallback.TryGetValue(libraryListId, out list);
		
		if (list == null || !list.Remove(func))
		{
			throw new Exception("unregisterLibraryListChangedNotification: LibraryListCallbackDelegate is not found in libraryListCallback");
		}
	}
	
	/// <summary>
	/// Listeners are matched by libraryList.libraryListId; an id with no entry is skipped quietly
	/// after logging.
	/// </summary>
	public void sendLibraryListChangedNotification(RDLibraryList libraryList)
	{
		Debug.Log("sendLibraryListChangedNotification: " + libraryList.libraryListId);
		
		if (libraryListCallback.ContainsKey(libraryList.libraryListId))
		{
			List<LibraryListCallbackDelegate> list = libraryListCallback[libraryList.libraryListId];
			
			foreach (LibraryListCallbackDelegate d in list)
			{
				d(libraryList);
			}
		}
	}
	
	// ------------------------------------------------------------------------
	
	public void registerProductChangedNotification(string productId, ProductCallbackDelegate func)
	{
		RDProduct product;
		
		// The product must already be in readerData.productCollection; otherwise registration
		// throws and nothing is stored.
		if (readerData.productCollection.ContainsKey(productId))
		{
			product = readerData.productCollection[productId];
		}
		else
		{
			throw new Exception("registerProductChangedNotification: productId does not exist in productCollection");
		}
		
		
		List<ProductCallbackDelegate> list;
		
		// Creates the per-product callback list on the first registration for this product id.
		if (!productCallback.TryGetValue(productId, out list))
		{
			list = new List<ProductCallbackDelegate>();
			productCallback[productId] = list;
		}
		
		if (list.Contains(func))
		{
			throw new Exception("registerProductChangedNotification: ProductCallbackDelegate already exist in productCallback");
		}
		
		list.Add(func);
		
		// Primes the listener with the product object from readerData.productCollection.
		func(product);
	}
	
	public void unregisterProductChangedNotification(string productId, ProductCallbackDelegate func)
	{
		List<ProductCallbackDelegate> list;
		
		// An id never registered leaves list null and falls through to the exception.
		productCallback.TryGetValue(productId, out list);
		
		if (list == null || !list.Remove(func))
		{
			throw new Exception("unregisterProductChangedNotification: ProductCallbackDelegate is not found in productCallback");
		}
	}
	
	/// <summary>
	/// Listeners are matched by product.productId, so a product sent under a different id than the
	/// one registered reaches none of them.
	/// </summary>
	public void sendProductChangedNotification(RDProduct product)
	{
		Debug.Log("sendProductChangedNotification: " + product.productId);
		
		if (productCallback.ContainsKey(product.productId))
		{
			List<ProductCallbackDelegate> list = productCallback[product.productId];
			
			foreach (ProductCallbackDelegate d in list)
			{
				d(product);
			}
		}
	}

	// ------------------------------------------------------------------------

	public void registerBookChangedNotification(string bookId, BookCallbackDelegate func)
	{
		RDBook book;
		
		// The book must already be in readerData.bookCollection; otherwise registration throws
		// before anything is stored.
		if (readerData.bookCollection.ContainsKey(bookId))
		{
			book = readerData.bookCollection[bookId];
		}
		else
		{
			throw new Exception("registerBookChangedNotification: bookId does not exist in bookCollection");
		}
		
		
		List<BookCallbackDelegate> list;
		
		// Creates the per-book callback list on the first registration for this book id.
		if (!bookCallback.TryGetValue(bookId, out list))
		{
			list = new List<BookCallbackDelegate>();
			bookCallback[bookId] = list;
		}
		
		if (list.Contains(func))
		{
			throw new Exception("registerBookChangedNotification: BookCallbackDelegate already exist in bookCallback");
		}
		
		list.Add(func);
		
		// Primes the listener with the book object from readerData.bookCollection.
		func(book);
	}
	
	public void unregisterBookChangedNotification(string bookId, BookCallbackDelegate func)
	{
		List<BookCallbackDelegate> list;
		
		// A book id never registered leaves list null and leads to the not-found exception.
		bookCallback.TryGetValue(bookId, out list);
		
		if (list == null || !list.Remove(func))
		{
			throw new Exception("unregisterBookChangedNotification: BookCallbackDelegate is not found in bookCallback");
		}
	}
	
	/// <summary>
	/// Listeners are matched by book.bookId; the book object itself is passed through unchanged.
	/// </summary>
	public void sendBookChangedNotification(RDBook book)
	{
		Debug.Log("sendBookChangedNotification: " + book.bookId);
		
		if (bookCallback.ContainsKey(book.bookId))
		{
			List<BookCallbackDelegate> list = bookCallback[book.bookId];
			
			foreach (BookCallbackDelegate d in list)
			{
				d(book);
			}
		}
	}
	
	// ------------------------------------------------------------------------

	public void registerBookRevisionDownloadProgressChangedNotification(string revisionId, BookRevisionDownloadProgressCallbackDelegate func)
	{
		// No existence check and no immediate call here, so a listener first hears of progress on
		// the next send for this revision id.
		List<BookRevisionDownloadProgressCallbackDelegate> list;
		
		if (!bookRevisionDownloadProgressCallback.TryGetValue(revisionId, out list))
		{
			list = new List<BookRevisionDownloadProgressCallbackDelegate>();
			bookRevisionDownloadProgressCallback[revisionId] = list;
		}
		
		if (list.Contains(func))
		{
			throw new Exception("registerBookRevisionDownloadProgressChangedNotification: BookRevisionDownloadProgressCallbackDelegate already exist in bookRevisionDownloadProgressCallback");
		}
		
		list.Add(func);
	}
	
	public void unregisterBookRevisionDownloadProgressChangedNotification(string revisionId, BookRevisionDownloadProgressCallbackDelegate func)
	{
		List<BookRevisionDownloadProgressCallbackDelegate> list;
		
		// A revision id never registered leaves list null and leads to the not-found exception.
		bookRevisionDownloadProgressCallback.TryGetValue(revisionId, out list);
		
		if (list == null || !list.Remove(func))
		{
			throw new Exception("unregisterBookRevisionDownloadProgressChangedNotification: BookRevisionDownloadProgressCallbackDelegate is not found in bookRevisionDownloadProgressCallback");
		}
	}
	
	/// <summary>
	/// Nothing is logged here, and each listener receives only revision.downloadProgress; e.g. a
	/// revision "r1" at progress 40 calls every "r1" listener with 40.
	/// </summary>
	public void sendBookRevisionDownloadProgressChangedNotification(RDRevision revision)
	{
		if (bookRevisionDownloadProgressCallback.ContainsKey(revision.revisionId))
		{
			List<BookRevisionDownloadProgressCallbackDelegate> list = bookRevisionDownloadProgressCallback[revision.revisionId];
			
			foreach (BookRevisionDownloadProgressCallbackDelegate d in list)
			{
				d(revision.downloadProgress);
			}
		}
	}

	// ------------------------------------------------------------------------

	public void registerMarketingSlotChangedNotification(string marketingSlotId, MarketingSlotCallbackDelegate func)
	{
		RDMarketingSlot marketingSlot;
		
		// The marketing slot must already be in readerData.marketingSlotCollection; otherwise
		// registration throws before anything is stored.
		if (readerData.marketingSlotCollection.ContainsKey(marketingSlotId))
		{
			marketingSlot = readerData.marketingSlotCollection[marketingSlotId];
		}
		else
		{
			throw new Exception("registerMarketingSlotChangedNotification: marketingSlotId does not exist in marketingSlotCollection");
		}
		
		List<MarketingSlotCallbackDelegate> list;
		
		// Creates the per-slot callback list on the first registration for this slot id.
		if (!marketingSlotCallback.TryGetValue(marketingSlotId, out list))
		{
			list = new List<MarketingSlotCallbackDelegate>();
			marketingSlotCallback[marketingSlotId] = list;
		}
		
		if (list.Contains(func))
		{
			throw new Exception("registerMarketingSlotChangedNotification: MarketingSlotCallbackDelegate already exist in marketingSlotCallback");
		}
		
		list.Add(func);
		
		// Primes the listener with the marketing slot object from readerData.
		func(marketingSlot);
	}
	
	public void unregisterMarketingSlotChangedNotification(string marketingSlotId, MarketingSlotCallbackDelegate func)
	{
		List<MarketingSlotCallbackDelegate> list;
		
		// A slot id never registered leaves list null and leads to the not-found exception.
		marketingSlotCallback.TryGetValue(marketingSlotId, out list);
		
		if (list == null || !list.Remove(func))
		{
			throw new Exception("unregisterMarketingSlotChangedNotification: MarketingSlotCallbackDelegate is not found in marketingSlotCallback");
		}
	}
	
	/// <summary>
	/// Unlike most send methods this one writes no log line; listeners are matched by
	/// marketingSlot.marketingSlotId.
	/// </summary>
	public void sendMarketingSlotChangedNotification(RDMarketingSlot marketingSlot)
	{
		if (marketingSlotCallback.ContainsKey(marketingSlot.marketingSlotId))
		{
			List<MarketingSlotCallbackDelegate> list = marketingSlotCallback[marketingSlot.marketingSlotId];
			
			foreach (MarketingSlotCallbackDelegate d in list)
			{
				d(marketingSlot);
			}
		}
	}

	// ------------------------------------------------------------------------

	public void registerCurrentSubscriptionOwnershipChangedNotification(OwnershipCallbackDelegate func)
	{
		if (currentSubscriptionOwnershipCallback.Contains(func))
		{
			throw new Exception("registerCurrentSubscriptionOwnershipChangedNotification: OwnershipCallbackDelegate already exist in currentSubscriptionOwnershipCallback");
		}
		
		currentSubscriptionOwnershipCallback.Add(func);
		
		// Primes the listener with readerData.currentSubscriptionOwnership, which the send method
		// below shows may be null.
		func(readerData.currentSubscriptionOwnership);
	}
	
	public void unregisterCurrentSubscriptionOwnershipChangedNotification(OwnershipCallbackDelegate func)
	{
		if (!currentSubscriptionOwnershipCallback.Remove(func))
		{
			throw new Exception("unregisterCurrentSubscriptionOwnershipChangedNotification: OwnershipCallbackDelegate is not found in currentSubscriptionOwnershipCallback");
		}
	}
	
	/// <summary>
	/// Null is an accepted value here: it is logged as the word null and still forwarded to every
	/// listener, so listeners must handle a null ownership.
	/// </summary>
	public void sendCurrentSubscriptionOwnershipChangedNotification(RDOwnership ownership)
	{
		// The null branch keeps JsonMapper.ToJson from being called on a null ownership for the
		// log line.
		if (ownership == null)
		{
			Debug.Log("sendCurrentSubscriptionOwnershipChangedNotification: null");
		}
		else
		{
			Debug.Log("sendCurrentSubscriptionOwnershipChangedNotification: " + JsonMapper.ToJson(ownership));
		}
		
		foreach (OwnershipCallbackDelegate d in currentSubscriptionOwnershipCallback)
		{
			d(ownership);
		}
	}

	// ------------------------------------------------------------------------

	public void registerUserInfoChangedNotification(UserInfoCallbackDelegate func)
	{
		if (userInfoCallback.Contains(func))
		{
			throw new Exception("registerUserInfoChangedNotification: UserInfoCallbackDelegate already exist in userInfoCallback");
		}
		
		userInfoCallback.Add(func);
		
		// The email address is passed in the userName position, so listeners registered here first
		// see the email where later sends pass whatever the caller gives as userName.
		func(readerData.user.userId, readerData.user.userEmailAddress, readerData.user.sessionId);
	}
	
	public void unregisterUserInfoChangedNotification(UserInfoCallbackDelegate func)
	{
		if (!userInfoCallback.Remove(func))
		{
			throw new Exception("unregisterUserInfoChangedNotification: UserInfoCallbackDelegate is not found in userInfoCallback");
		}
	}
	
	public void sendUserInfoChangedNotification(string userId, string userName, string sessionId)
	{
		// The session id is left out of the log line; only the user id and name are written.
		Debug.Log("sendUserInfoChangedNotification: " + userId + " " + userName);
		
		foreach (UserInfoCallbackDelegate d in userInfoCallback)
		{
			d(userId, userName, sessionId);
		}
	}

	// ------------------------------------------------------------------------

	public void registerUserSettingChangedNotification(UserSettingCallbackDelegate func)
	{
		if (userSettingCallback.Contains(func))
		{
			throw new Exception("registerUserSettingChangedNotification: UserSettingCallbackDelegate already exist in userSettingCallback");
		}
		
		userSettingCallback.Add(func);
		
		// Primes the listener with the current auto-update flag from readerData.ShouldAutoUpdate.
		func(readerData.ShouldAutoUpdate);
	}

	public void unregisterUserSettingChangedNotification(UserSettingCallbackDelegate func)
	{
		if (!userSettingCallback.Remove(func))
		{
			throw new Exception("unregisterUserSettingChangedNotification: UserSettingCallbackDelegate is not found in userSettingCallback");
		}
	}
	
	public void sendUserSettingChangedNotification(bool shouldAutoUpdate)
	{
		// Forwards the flag as given; readerData.ShouldAutoUpdate is not changed by this call.
		Debug.Log("sendUserSettingChangedNotification: " + shouldAutoUpdate);
		
		foreach (UserSettingCallbackDelegate d in userSettingCallback)
		{
			d(shouldAutoUpdate);
		}
	}

	// ------------------------------------------------------------------------

	public void registerServerSettingChangedNotification(ServerSettingCallbackDelegate func)
	{
		if (serverSettingCallback.Contains(func))
		{
			throw new Exception("registerServerSettingChangedNotification: ServerSettingCallbackDelegate already exist in serverSettingCallback");
		}
		
		serverSettingCallback.Add(func);
		
		// Finds the index of the first server entry whose serverHost equals readerData.serverHost
		// and passes that index; e.g. hosts [A, B, C] with current host B gives func(1).
		for (int i = 0; i < readerData.serverDetailList.Count; i++)
		{
			if (readerData.serverHost == readerData.serverDetailList[i].serverHost)
			{
				func(i);
				// Stops at the first match, so with duplicate hosts only the lowest index is
				// reported; with no match the loop ends without calling func, yet the callback
				// stays registered.
				break;
			}
		}
	}

	public void unregisterServerSettingChangedNotification(ServerSettingCallbackDelegate func)
	{
		if (!serverSettingCallback.Remove(func))
		{
			throw new Exception("unregisterServerSettingChangedNotification: ServerSettingCallbackDelegate is not found in serverSettingCallback");
		}
	}
	
	/// <summary>
	/// Forwards the given index unchanged; it is not checked against serverDetailList.
	/// </summary>
	public void sendServerSettingChangedNotification(int currentServerHost)
	{
		Debug.Log("sendServerSettingChangedNotification: " + currentServerHost);
		
		foreach (ServerSettingCallbackDelegate d in serverSettingCallback)
		{
			d(currentServerHost);
		}
	}

	// ------------------------------------------------------------------------

	public void registerReadingLevelFilterChangedNotification(ReadingLevelFilterCallbackDelegate func)
	{
		if (readingLevelFilterCallback.Contains(func))
		{
			throw new Exception("registerReadingLevelFilterChangedNotification: ReadingLevelFilterCallbackDelegate already exist in readingLevelFilterCallback");
		}
		
		readingLevelFilterCallback.Add(func);
		
		// Primes the listener with the list returned by readerData.ReadingLevelFilter.
		func(readerData.ReadingLevelFilter);
	}

	public void unregisterReadingLevelFilterChangedNotification(ReadingLevelFilterCallbackDelegate func)
	{
		if (!readingLevelFilterCallback.Remove(func))
		{
			throw new Exception("unregisterReadingLevelFilterChangedNotification: ReadingLevelFilterCallbackDelegate is not found in readingLevelFilterCallback");
		}
	}
	
	/// <summary>
	/// Forwards the given list of reading levels unchanged to every listener in registration order.
	/// </summary>
	public void sendReadingLevelFilterChangedNotification(List<ReadingLevel> readingLevel)
	{
		// Only the method name is logged; the reading levels are not written out.
		Debug.Log("sendReadingLevelFilterChangedNotification: ");
		
		foreach (ReadingLevelFilterCallbackDelegate d in readingLevelFilterCallback)
		{
			d(readingLevel);
		}
	}
}
