/*
 * Keeps one optional last-modified time for each of seven record categories: books, book lists,
 * products, curated lists, marketing slots, ownerships and purchases. The copy constructor copies
 * all seven values. reset sets every one of them back to null, so no category has a known time.
 */
using System;

public class RDRecordLastModifiedTimes
{
	public RDRecordLastModifiedTimes () {}
	public RDRecordLastModifiedTimes (RDRecordLastModifiedTimes lastModifiedTimes)
	{
		books = lastModifiedTimes.books;
		bookLists = lastModifiedTimes.bookLists;
		products = lastModifiedTimes.products;
		curatedProductLists = lastModifiedTimes.curatedProductLists;
		marketingSlot = lastModifiedTimes.marketingSlot;
		ownerships = lastModifiedTimes.ownerships;
		purchases = lastModifiedTimes.purchases;
	}

	public void reset()
	{
		books = null;
		bookLists = null;
		products = null;
		curatedProductLists = null;
		marketingSlot = null;
		ownerships = null;
		purchases = null;
	}

public DateTime? books;
	public DateTime? bookLists;
	public DateTime? products;
	public DateTime? curatedProductLists;
	public DateTime? marketingSlot;
	public DateTime? ownerships;
	public DateTime? purchases;
}
