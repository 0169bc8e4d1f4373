/*
 * Holds one ownership record: its id and type, the book or book list it covers, the purchase ids,
 * the last expiry time and the last modified time. setFromReturnValue fills it from a server
 * ownership result, and the copy constructor copies every field.
 */
using System;

public class RDOwnership
{
	public RDOwnership () {}
	public RDOwnership (RDOwnership ownership)
	{
		ownershipId = ownership.ownershipId;
		ownershipType = ownership.ownershipType;
		bookId = ownership.bookId;
		purchaseId = ownership.purchaseId;
		bookListId = ownership.bookListId;
		lastPurchaseId = ownership.lastPurchaseId;
		lastExpirationTime = ownership.lastExpirationTime;
		lastModifiedTime = ownership.lastModifiedTime;
		subscriptionExpirationState = ownership.subscriptionExpirationState;
	}

	public void setFromReturnValue(ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail retVal)
	{
		ownershipId = retVal.ownershipId;
		ownershipType = retVal.ownershipType;
		bookId = retVal.bookId;
		purchaseId = retVal.purchaseId;
		bookListId = retVal.bookListId;
		lastPurchaseId = retVal.lastPurchaseId;
		lastExpirationTime = retVal.lastExpirationTime;
		lastModifiedTime = retVal.lastModifiedTime;
	}

	// Notice data
	public string ownershipId;
	public EnumTypes.OwnershipType ownershipType;
	public DateTime lastModifiedTime;

	public string bookId;	
	public string purchaseId;

	public string bookListId;

	public string lastPurchaseId;
	/// <summary>
	/// Nullable, so a record that has no expiry can leave it null.
	/// </summary>
	public DateTime? lastExpirationTime;	
	/// <summary>
	/// setFromReturnValue does not set this field, so it starts as EXPIRED and keeps that value
	/// until other code changes it; the copy constructor carries it over.
	/// </summary>
	public SubscriptionExpirationState subscriptionExpirationState = SubscriptionExpirationState.EXPIRED;
}
