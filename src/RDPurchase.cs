/*
 * Holds one purchase record: the purchase and product ids, state, type, transaction and modified
 * timestamps, and an optional error code with its message. setFromReturnValue and the copy
 * constructor assign the same eight fields, so a refresh or a copy replaces every value.
 */
using System;

public class RDPurchase
{
	public RDPurchase () {}
	public RDPurchase (RDPurchase purchase)
	{
		purchaseId = purchase.purchaseId;
		productId = purchase.productId;
		state = purchase.state;
		type = purchase.type;
		effectiveTransactionTimestamp = purchase.effectiveTransactionTimestamp;
		lastModifiedTime = purchase.lastModifiedTime;
		errorCode = purchase.errorCode;
		errorMessage = purchase.errorMessage;
	}

	public void setFromReturnValue(ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail retVal)
	{
		purchaseId = retVal.purchaseId;
		productId = retVal.productId;
		state = retVal.state;
		type = retVal.type;
		effectiveTransactionTimestamp = retVal.effectiveTransactionTimestamp;
		lastModifiedTime = retVal.lastModifiedTime;
		errorCode = retVal.errorCode;
		errorMessage = retVal.errorMessage;
	}

	// Notice data
	public string purchaseId;
	public string productId;
	public EnumTypes.PurchaseState state;
	public EnumTypes.PurchaseType type;
	public DateTime effectiveTransactionTimestamp;
	public DateTime lastModifiedTime;
	/// <summary>
	/// Nullable, so a purchase without an error can leave it null.
	/// </summary>
	public EnumTypes.PurchaseError? errorCode;
	public string errorMessage;
}
