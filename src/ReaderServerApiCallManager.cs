/*
 * Builds request objects for a remote reader-service API and turns the JSON each call returns into
 * a typed return-value object. Each public request method puts its arguments into a Hashtable
 * under the names the server expects, turning DateTime and enum values into strings through the
 * serialization helpers. It then hands the API name, that table and a private parser to
 * CreateTypedReaderServerApiCall, which adds the current SessionId unless told not to and wraps
 * everything in a TypedReaderServerApiCall. The caller launches that object, either as a coroutine
 * or synchronously, and then asks it for the value, which runs the stored parser over the
 * JsonData. Host, URL, API version and session ID are shared manager state, but each call takes
 * their values when it is created, so later changes only affect calls made afterwards. Several
 * parsers read a sessionId from the response, but nothing here copies it into SessionId, so the
 * caller has to set it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LitJson;

/// <summary>
/// The ReaderServerApiCallManager class provides an interface to interact with the server API.
/// </summary>
public class ReaderServerApiCallManager
{
	// URL components for server communication
	private const string ServerApiUrlScheme = "https";
	/// <summary>
	/// Added straight after the host to form serverUrl, the single endpoint that every
	/// TypedReaderServerApiCall built by this manager is pointed at.
	/// </summary>
	private const string ServerApiUrlPath = "/calmenia/control/xmlrpc";
	/// <summary>
	/// Used only by GetSubscriptionManagementUrl, which builds a link for a browser rather than a
	/// call object, so this path never goes through CreateTypedReaderServerApiCall.
	/// </summary>
	private const string ServerSubscriptionManagementUrlPath = "/calmenia/control/manageSubscription";
	
	/// <summary>
	/// Passed unchanged into every call object; the manager never starts a coroutine itself, and
	/// launching is left to whoever holds the returned call.
	/// </summary>
	private CoroutineManager coroutineManager;
	
	/// <summary>
	/// Kept apart from serverUrl because GetSubscriptionManagementUrl needs the bare host with a
	/// different path.
	/// </summary>
	private string serverHost;
	/// <summary>
	/// Derived from the scheme, host and API path, and rebuilt by both the constructor and
	/// setServerHost; any other code that changes serverHost must also rebuild this field, or calls
	/// will go to the old host.
	/// </summary>
	private string serverUrl;
	/// <summary>
	/// Forwarded as-is to every call object; nothing in this class checks or compares it.
	/// </summary>
	private string apiVersion;

	/// <summary>
	/// Initializes a new instance of the <see cref="ReaderServerApiCallManager"/> class.
	/// </summary>
	/// <param name="coroutineManager">A coroutine manager to use to run server API calls.</param>
	/// <param name="serverHost">The host portion of the server URL.</param>
	/// <param name="apiVersion">The required API version to use to communicate with the server.</param>
	public ReaderServerApiCallManager(CoroutineManager coroutineManager, string serverHost, string apiVersion)
	{
		// Only stored here; no call is made and nothing is validated until a request method is
		// used.
		this.coroutineManager = coroutineManager;
		this.serverHost = serverHost;
		// The three parts are joined with no separator except "://", so a host with a trailing
		// slash yields a doubled slash before the path; a null host is formatted as an empty
		// string rather than throwing.
		this.serverUrl = string.Format("{0}://{1}{2}", ServerApiUrlScheme, serverHost, ServerApiUrlPath);
		this.apiVersion = apiVersion;
	}
	
	/// <summary>
	/// Gets or sets the session ID to use for authenticated server API calls.
	/// </summary>
	public string SessionId {get; set;}
	
	/// <summary>
	/// Sets the host portion of the server URL.
	/// </summary>
	public void setServerHost(string serverHost)
	{
		// Also changes the host used by GetSubscriptionManagementUrl, which reads serverHost
		// directly.
		this.serverHost = serverHost;
		// Call objects created before this point already hold the previous URL string and keep
		// sending there; only calls created afterwards use the new host.
		this.serverUrl = string.Format("{0}://{1}{2}", ServerApiUrlScheme, serverHost, ServerApiUrlPath);
	}
	
	/// <summary>
	/// Creates a support session for a user who does not have an actual account.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> CreateAndAuthenticateAnonymousAccount()
	{
		// Uses the overload that takes a bool and passes false, so no session ID is needed or sent
		// and the parameter table stays null; this is the only request method here that can be
		// called before SessionId is set.
		return CreateTypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue>("createAndAuthenticateAnonymousAccount", false, ParseCreateAndAuthenticateAnonymousAccountReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed products and returns a list of all product IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedProductsReturnValue> GetChangedProducts(DateTime? lastModifiedTime = null)
	{
		// An empty table rather than null, although the session path would create one anyway; the
		// sessionId entry is added to this table later.
		var parameters = new Hashtable();
		// When no time is given, the key is left out of the table entirely rather than sent with a
		// null value, so the server sees a request with only sessionId.
		if(lastModifiedTime != null) {
			// The cast cannot fail because of the check above; the text format of the timestamp is
			// decided by the helper, not here.
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		// This overload takes an IDictionary and no bool, so it adds sessionId, and it throws
		// InvalidOperationException when SessionId is still null.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedProductsReturnValue>("getChangedProducts", parameters, ParseGetChangedProductsReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of products.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetProductDetailsReturnValue> GetProductDetails(List<string> productIds)
	{
		var parameters = new Hashtable();
		// The list is stored as given, with no check for null, empty or duplicate IDs; whatever
		// the caller passes is what the call object receives.
		parameters.Add("productIds", productIds);
		
		// Same session rule as the other table-based requests; the parser expects a productDetails
		// array in the response.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetProductDetailsReturnValue>("getProductDetails", parameters, ParseGetProductDetailsReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed curated product lists and returns a list of all curated product list IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedCuratedProductListsReturnValue> GetChangedCuratedProductLists(DateTime? lastModifiedTime = null)
	{
		// Follows the same optional-timestamp pattern as GetChangedProducts; the two methods
		// differ only in API name and return type.
		var parameters = new Hashtable();
		if(lastModifiedTime != null) {
			// Only reached when a time was supplied; the helper does the DateTime-to-string
			// conversion so every changed-list request formats times in the same way.
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedCuratedProductListsReturnValue>("getChangedCuratedProductLists", parameters, ParseGetChangedCuratedProductListsReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of curated product lists.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetCuratedProductListDetailsReturnValue> GetCuratedProductListDetails(List<string> curatedProductListIds)
	{
		// The key name must match what the server expects for this API; it is not derived from the
		// C# parameter name.
		var parameters = new Hashtable();
		parameters.Add("curatedProductListIds", curatedProductListIds);
		
		return CreateTypedReaderServerApiCall<ReaderServerApiGetCuratedProductListDetailsReturnValue>("getCuratedProductListDetails", parameters, ParseGetCuratedProductListDetailsReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed marketing slots and returns a list of all marketing slot IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedMarketingSlotsReturnValue> GetChangedMarketingSlots(DateTime? lastModifiedTime = null)
	{
		// Same shape as the other GetChanged methods: leaving lastModifiedTime null omits the key
		// and still sends the session ID.
		var parameters = new Hashtable();
		if(lastModifiedTime != null) {
			// Converted to a string before it is stored, because the table is serialized as it is
			// and a raw DateTime is not sent.
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedMarketingSlotsReturnValue>("getChangedMarketingSlots", parameters, ParseGetChangedMarketingSlotsReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of marketing slots.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetMarketingSlotDetailsReturnValue> GetMarketingSlotDetails(List<string> marketingSlotIds)
	{
		// IDs go through unchanged; the response parser rebuilds the result from the
		// marketingSlotDetails array, not from this list.
		var parameters = new Hashtable();
		parameters.Add("marketingSlotIds", marketingSlotIds);
		
		return CreateTypedReaderServerApiCall<ReaderServerApiGetMarketingSlotDetailsReturnValue>("getMarketingSlotDetails", parameters, ParseGetMarketingSlotDetailsReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed books and returns a list of all book IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedBooksReturnValue> GetChangedBooks(DateTime? lastModifiedTime = null)
	{
		// A null lastModifiedTime skips the Add call below; sessionId is still appended when the
		// call is created.
		var parameters = new Hashtable();
		if(lastModifiedTime != null) {
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		// Paired with ParseGetChangedBooksReturnValue, which reads an optional lastModifiedTime
		// and a required bookIds array.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedBooksReturnValue>("getChangedBooks", parameters, ParseGetChangedBooksReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of books, including the latest revisions of both the full and sample variants of the provided revision permissions.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetBookDetailsReturnValue> GetBookDetails(List<string> bookIds, EnumTypes.BookVariantDeviceCategory bookVariantDeviceCategory, EnumTypes.BookVariantPlatform bookVariantPlatform)
	{
		// Three entries go in before the session ID is added, so the server receives four keys in
		// total.
		var parameters = new Hashtable();
		parameters.Add("bookIds", bookIds);
		// Enums are turned into strings with GenerateEnumString instead of being stored directly;
		// the comment in UploadBookReadStatistics notes that a raw enum would be sent as an int.
		parameters.Add("bookVariantDeviceCategory", ReaderServerApiCallSerializationHelpers.GenerateEnumString<EnumTypes.BookVariantDeviceCategory>(bookVariantDeviceCategory));
		// The platform enum goes through the same conversion as the device category above.
		parameters.Add("bookVariantPlatform", ReaderServerApiCallSerializationHelpers.GenerateEnumString<EnumTypes.BookVariantPlatform>(bookVariantPlatform));
		
		// The matching parser reads an optional full revision and an optional sample revision for
		// each book.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetBookDetailsReturnValue>("getBookDetails", parameters, ParseGetBookDetailsReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed user purchases and returns a list of all purchase IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedUserPurchasesReturnValue> GetChangedUserPurchases(DateTime? lastModifiedTime = null)
	{
		// Omitting lastModifiedTime still produces a valid request; the table then holds only
		// sessionId.
		var parameters = new Hashtable();
		if(lastModifiedTime != null) {
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		// Needs SessionId to be set, like every request that takes a table; otherwise creating the
		// call throws InvalidOperationException.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedUserPurchasesReturnValue>("getChangedUserPurchases", parameters, ParseGetChangedUserPurchasesReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of user purchases.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetUserPurchaseDetailsReturnValue> GetUserPurchaseDetails(List<string> purchaseIds)
	{
		// The list object itself becomes the table value; no filtering or deduplication happens
		// here.
		var parameters = new Hashtable();
		parameters.Add("purchaseIds", purchaseIds);
		
		return CreateTypedReaderServerApiCall<ReaderServerApiGetUserPurchaseDetailsReturnValue>("getUserPurchaseDetails", parameters, ParseGetUserPurchaseDetailsReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed user ownership records and returns a list of all ownership IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedUserOwnershipRecordsReturnValue> GetChangedUserOwnershipRecords(DateTime? lastModifiedTime = null)
	{
		// Same optional-timestamp pattern as the other GetChanged requests.
		var parameters = new Hashtable();
		if(lastModifiedTime != null) {
			// Only added when a time was given, so the null and non-null cases produce differently
			// shaped requests.
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		// Paired with a parser that reads ownershipIds as a required string array.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedUserOwnershipRecordsReturnValue>("getChangedUserOwnershipRecords", parameters, ParseGetChangedUserOwnershipRecordsReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of user ownership records.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetUserOwnershipRecordDetailsReturnValue> GetUserOwnershipRecordDetails(List<string> ownershipIds)
	{
		// Sent under "ownershipIds", the same name the changed-records parser reads its ID array
		// from.
		var parameters = new Hashtable();
		parameters.Add("ownershipIds", ownershipIds);
		
		return CreateTypedReaderServerApiCall<ReaderServerApiGetUserOwnershipRecordDetailsReturnValue>("getUserOwnershipRecordDetails", parameters, ParseGetUserOwnershipRecordDetailsReturnValue);
	}
	
	/// <summary>
	/// Gets a count of the changed booklists and returns a list of all booklist IDs.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetChangedBookListsReturnValue> GetChangedBookLists(DateTime? lastModifiedTime = null)
	{
		// Table built the same way as for the other changed lists; only the API name and parser
		// differ.
		var parameters = new Hashtable();
		if(lastModifiedTime != null) {
			// Only present when the caller supplied a time.
			parameters.Add("lastModifiedTime", ReaderServerApiCallSerializationHelpers.GenerateTimestampString((DateTime)lastModifiedTime));
		}
		
		// Still requires SessionId, because the IDictionary overload always asks for the session
		// ID to be added.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetChangedBookListsReturnValue>("getChangedBookLists", parameters, ParseGetChangedBookListsReturnValue);
	}
	
	/// <summary>
	/// Gets the latest description information about a set of booklists.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetBookListDetailsReturnValue> GetBookListDetails(List<string> bookListIds)
	{
		var parameters = new Hashtable();
		// The key is spelled "bookListIds", matching the name the GetChangedBookLists parser
		// reads.
		parameters.Add("bookListIds", bookListIds);
		
		// The parser fills one detail object per element of the bookListDetails array.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetBookListDetailsReturnValue>("getBookListDetails", parameters, ParseGetBookListDetailsReturnValue);
	}
	
	/// <summary>
	/// Initiates a purchase for a free product.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiInitiateFreePurchaseReturnValue> InitiateFreePurchase(string productId)
	{
		var parameters = new Hashtable();
		// Only the product ID is sent; the server's response is expected to carry a purchaseId.
		parameters.Add("productId", productId);
		
		// The parser requires a purchaseId in the response.
		return CreateTypedReaderServerApiCall<ReaderServerApiInitiateFreePurchaseReturnValue>("initiateFreePurchase", parameters, ParseInitiateFreePurchaseReturnValue);
	}
	
	/// <summary>
	/// Initiates a purchase for an Amazon FPS product.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiInitiateAmazonFpsPurchaseReturnValue> InitiateAmazonFpsPurchase(string productId, string refreshUrl)
	{
		var parameters = new Hashtable();
		// Product ID and refresh URL are both sent as given, with no null check.
		parameters.Add("productId", productId);
		// Stored unescaped, because here it is a table value; GetSubscriptionManagementUrl escapes
		// the same kind of value because it puts it into a query string.
		parameters.Add("refreshUrl", refreshUrl);
		
		// The parser treats purchaseId as required and returnUrl as optional.
		return CreateTypedReaderServerApiCall<ReaderServerApiInitiateAmazonFpsPurchaseReturnValue>("initiateAmazonFpsPurchase", parameters, ParseInitiateAmazonFpsPurchaseReturnValue);
	}
	
	/// <summary>
	/// Cancels a pending FPS purchase.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiCancelPendingFpsPurchaseReturnValue> CancelPendingFpsPurchase(string purchaseId)
	{
		var parameters = new Hashtable();
		// The response carries no data this code reads; its parser returns an empty object.
		parameters.Add("purchaseId", purchaseId);
		
		return CreateTypedReaderServerApiCall<ReaderServerApiCancelPendingFpsPurchaseReturnValue>("cancelPendingFpsPurchase", parameters, ParseCancelPendingFpsPurchaseReturnValue);
	}

	/// <summary>
	/// Initiates a purchase for a Google Play Store product.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue> InitiateGooglePlayStorePurchase(string productId)
	{
		var parameters = new Hashtable();
		// Same single-parameter shape as InitiateFreePurchase, but the parser also requires a
		// purchaseDeveloperPayload.
		parameters.Add("productId", productId);
		
		// Session ID is added as for every table-based call.
		return CreateTypedReaderServerApiCall<ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue>("initiateGooglePlayStorePurchase", parameters, ParseInitiateGooglePlayStorePurchaseReturnValue);
	}
	
	/// <summary>
	/// Cancels a pending Google Play Store purchase.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStorePurchaseReturnValue> CancelGooglePlayStorePurchase(string purchaseId, EnumTypes.PurchaseError reasonCode, string reasonMessage)
	{
		var parameters = new Hashtable();
		// The purchase ID should come from an earlier initiate call; nothing here checks that.
		parameters.Add("purchaseId", purchaseId);
		// The error enum is sent as its string form through the same helper that GetBookDetails
		// uses.
		parameters.Add("reasonCode", ReaderServerApiCallSerializationHelpers.GenerateEnumString<EnumTypes.PurchaseError>(reasonCode));
		// The message is free text and may be null; it is stored without conversion.
		parameters.Add("reasonMessage", reasonMessage);
		
		// The response carries no data this code reads.
		return CreateTypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStorePurchaseReturnValue>("cancelGooglePlayStorePurchase", parameters, ParseCancelGooglePlayStorePurchaseReturnValue);
	}
	
	/// <summary>
	/// Verifies a Google Play Store purchase.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue> VerifyGooglePlayStorePurchase(string purchaseId, string purchaseData, string purchaseSignature)
	{
		var parameters = new Hashtable();
		// Three strings are sent as given; nothing here checks the purchase data or signature.
		parameters.Add("purchaseId", purchaseId);
		parameters.Add("purchaseData", purchaseData);
		// The signature goes in unchanged; any checking of it happens on the server side of the
		// call.
		parameters.Add("purchaseSignature", purchaseSignature);
		
		// The parser ignores the response body and returns an empty object, so the caller learns
		// only whether the call succeeded, not any verification details.
		return CreateTypedReaderServerApiCall<ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue>("verifyGooglePlayStorePurchase", parameters, ParseVerifyGooglePlayStorePurchaseReturnValue);
	}
	
	/// <summary>
	/// Retries verifying a Google Play Store purchase that has already been submitted for verification.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiRetryGooglePlayStorePurchaseVerificationReturnValue> RetryGooglePlayStorePurchaseVerification(string purchaseId)
	{
		var parameters = new Hashtable();
		// Only the purchase ID is sent; the data and signature from VerifyGooglePlayStorePurchase
		// are not sent again.
		parameters.Add("purchaseId", purchaseId);
		
		// Like the verify call, its parser reads nothing from the response.
		return CreateTypedReaderServerApiCall<ReaderServerApiRetryGooglePlayStorePurchaseVerificationReturnValue>("retryGooglePlayStorePurchaseVerification", parameters, ParseRetryGooglePlayStorePurchaseVerificationReturnValue);
	}
	
	/// <summary>
	/// Requests that a Google Play Store subscription be canceled.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStoreSubscriptionReturnValue> CancelGooglePlayStoreSubscription(string productId)
	{
		var parameters = new Hashtable();
		// Identifies the subscription by product ID rather than by purchase ID.
		parameters.Add("productId", productId);
		
		// The response carries no data this code reads.
		return CreateTypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStoreSubscriptionReturnValue>("cancelGooglePlayStoreSubscription", parameters, ParseCancelGooglePlayStoreSubscriptionReturnValue);
	}
	
	/// <summary>
	/// Requests that a book data download URL for a particular book revision be returned.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiRequestBookDataDownloadReturnValue> RequestBookDataDownload(string bookRevisionId)
	{
		var parameters = new Hashtable();
		// Takes a revision ID, such as the revisionId that ParseGetBookDetailsReturnValue reads
		// for the full or sample revision.
		parameters.Add("bookRevisionId", bookRevisionId);
		
		// The parser requires bookDataUrl; this class does not download from it.
		return CreateTypedReaderServerApiCall<ReaderServerApiRequestBookDataDownloadReturnValue>("requestBookDataDownload", parameters, ParseRequestBookDataDownloadReturnValue);
	}
	
	/// <summary>
	/// Gets the user's latest known credit balance.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiGetUserCreditBalanceReturnValue> GetUserCreditBalance()
	{
		// An empty table has the same effect as the two-argument overload, since both go through
		// the session path; the request carries only sessionId.
		var parameters = new Hashtable();
		
		// The parser reads creditBalance as a required integer.
		return CreateTypedReaderServerApiCall<ReaderServerApiGetUserCreditBalanceReturnValue>("getUserCreditBalance", parameters, ParseGetUserCreditBalanceReturnValue);
	}
	
	/// <summary>
	/// Upgrades an anonymous user to a logged-in user.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiUpgradeAnonToLoginUserReturnValue> UpgradeAnonToLoginUser(string emailAddress, string password)
	{
		var parameters = new Hashtable();
		// Credentials are added beside the session ID, so this upgrade needs the current session,
		// normally the one returned by CreateAndAuthenticateAnonymousAccount.
		parameters.Add("emailAddress", emailAddress);
		// Sent as the plain string given; nothing here hashes or changes it.
		parameters.Add("password", password);
		
		// The response carries a new userUuid and sessionId, which the caller has to copy into
		// SessionId itself if it is to be used.
		return CreateTypedReaderServerApiCall<ReaderServerApiUpgradeAnonToLoginUserReturnValue>("upgradeAnonToLoginUser", parameters, ParseUpgradeAnonToLoginUserReturnValue);
	}
	
	/// <summary>
	/// Authenticate a user with an email address and password.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiAuthenticateWithEmailReturnValue> AuthenticateWithEmail(string emailAddress, string password)
	{
		var parameters = new Hashtable();
		// This login request also goes through the default overload, so a session ID must already
		// be set before it can be created.
		parameters.Add("emailAddress", emailAddress);
		parameters.Add("password", password);
		
		// The server name is "authenticateUserWithEmail", which does not match this method's name;
		// the string is what is sent.
		return CreateTypedReaderServerApiCall<ReaderServerApiAuthenticateWithEmailReturnValue>("authenticateUserWithEmail", parameters, ParseAuthenticateWithEmailReturnValue);
	}
	
	/// <summary>
	/// Changes the email address and/or password associated with the user's account.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiChangeUserPasswordReturnValue> ChangeUserPassword(string emailAddress, string originalPassword, string newPassword)
	{
		var parameters = new Hashtable();
		// Email goes in with both passwords, so one call can change either or both, as the summary
		// describes.
		parameters.Add("emailAddress", emailAddress);
		// The C# parameter is originalPassword but the server key is "oldPassword"; renaming one
		// side requires keeping the other in step.
		parameters.Add("oldPassword", originalPassword);
		parameters.Add("newPassword", newPassword);
		
		// Returns a userUuid and sessionId, like the login calls; as before, SessionId is not
		// updated here.
		return CreateTypedReaderServerApiCall<ReaderServerApiChangeUserPasswordReturnValue>("changeUserPassword", parameters, ParseChangeUserPasswordReturnValue);
	}
	
	/// <summary>
	/// Resets the password associated with this user's account.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiResetUserPasswordReturnValue> ResetUserPassword(string emailAddress)
	{
		var parameters = new Hashtable();
		// Only the email is sent, but the session ID is still required and added.
		parameters.Add("emailAddress", emailAddress);
		
		// The parser returns an empty object, so success or failure is all the caller learns.
		return CreateTypedReaderServerApiCall<ReaderServerApiResetUserPasswordReturnValue>("resetUserPassword", parameters, ParseResetUserPasswordReturnValue);
	}
	
	/// <summary>
	/// Gets a subscription management URL so the user can manage their subscription in a web browser.
	/// </summary>
	public string GetSubscriptionManagementUrl(string productId, string refreshUrl)
	{
		// Checked first because the link embeds the session ID; without one it throws rather than
		// building a URL with an empty sessionId.
		if(SessionId == null) {
			throw new InvalidOperationException("Trying to get a subscription management URL for a product, but no session ID has been set");
		}

		// Each value is escaped with Uri.EscapeDataString, which throws on a null argument, so
		// productId and refreshUrl must be non-null; for example, a productId of "a b&c" becomes
		// "a%20b%26c".
		return string.Format(
			"{0}://{1}{2}?productId={3}&refreshUrl={4}&sessionId={5}",
			ServerApiUrlScheme,
			serverHost,
			ServerSubscriptionManagementUrlPath,
			Uri.EscapeDataString(productId),
			Uri.EscapeDataString(refreshUrl),
			Uri.EscapeDataString(SessionId)
		);
	}

	/// <summary>
	/// Uploads book read statistics.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiUploadBookReadStatisticsReturnValue> UploadBookReadStatistics(List<ReadStatisticsRecord> readStatisticsRecordList)
	{
		// One Hashtable is built per record, in list order; a null list throws
		// NullReferenceException at the foreach, and an empty list sends an empty array.
		var readStatisticsArray = new List<Hashtable>();
		foreach(ReadStatisticsRecord record in readStatisticsRecordList)
		{
			// A new table for every record, so no values carry over from one record to the next.
			var readStatistics = new Hashtable();
			// These fields are copied as they are, with no conversion; only bookVariant below is
			// turned into a string.
			readStatistics.Add("version", record.version);
			readStatistics.Add("deviceId", record.deviceId);
			readStatistics.Add("bookId", record.bookId);
			readStatistics.Add("isFreeBook", record.isFreeBook);
			readStatistics.Add("maxTicks", record.maxTicks);
			readStatistics.Add("tickInterval", record.tickInterval);
			readStatistics.Add("startTime", record.startTime);
			readStatistics.Add("numTicks", record.numTicks);
			// Last of the copied fields; each record must have every field above set, since none
			// of them is checked for null.
			readStatistics.Add("confirmed", record.confirmed);

			// If we're using an enum here, the serializer interprets it as an int
			// The server requires an enum string as well
			if(record.bookVariant == BookRevisionType.FULL_REVISION)
			{
				readStatistics.Add("bookVariant", "FULL");
			}
			else
			{
				readStatistics.Add("bookVariant", "SAMPLE");
			}
			
			// The key is left out when there is no subscription, rather than sent as null, so
			// records without a subscription have one key fewer.
			if(record.subscriptionId != null)
			{
				readStatistics.Add("subscriptionId", record.subscriptionId);
			}
			// Added after the optional key, so every table in the list is complete before it is
			// stored.
			readStatisticsArray.Add(readStatistics);
		}

		var parameters = new Hashtable();
		// The whole list goes under a single key, and the session ID is added next to it.
		parameters.Add("readStatistics", readStatisticsArray);
		
		// The parser reads nothing from the response.
		return CreateTypedReaderServerApiCall<ReaderServerApiUploadBookReadStatisticsReturnValue>("uploadBookReadStatistics", parameters, ParseUploadBookReadStatisticsReturnValue);
	}

	/// <summary>
	/// Applies a promo code to the user's account.
	/// </summary>
	public TypedReaderServerApiCall<ReaderServerApiApplyPromoCodeReturnValue> ApplyPromoCode(string promoCode)
	{
		var parameters = new Hashtable();
		// The code is sent as given; the parser treats the returned purchaseId as optional, since
		// not every promo code may create a purchase.
		parameters.Add("promoCode", promoCode);
		
		return CreateTypedReaderServerApiCall<ReaderServerApiApplyPromoCodeReturnValue>("applyPromoCode", parameters, ParseApplyPromoCodeReturnValue);
	}
	
	// Methods for parsing API responses

	private ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue ParseCreateAndAuthenticateAnonymousAccountReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		// Each parser creates a new result object and fills it field by field; apiCall is passed
		// only so the helpers receive it.
		var returnValue = new ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue();
		// Read with the Required helper, the same as sessionId below; the result is returned, not
		// stored in SessionId.
		returnValue.userUuid = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "userUuid");
		returnValue.sessionId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "sessionId");

		return returnValue;
	}
	
	/// <summary>
	/// Reads an optional lastModifiedTime and a required productIds array; the timestamp can be
	/// passed back as lastModifiedTime on a later GetChangedProducts call.
	/// </summary>
	private ReaderServerApiGetChangedProductsReturnValue ParseGetChangedProductsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedProductsReturnValue();
		// Read with the Optional helper, so a response without this member is not treated in the
		// same way as one missing productIds.
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		returnValue.productIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "productIds");
		
		return returnValue;
	}
	
	/// <summary>
	/// Turns the productDetails array into a list of detail objects in the order the server sent
	/// them.
	/// </summary>
	private ReaderServerApiGetProductDetailsReturnValue ParseGetProductDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetProductDetailsReturnValue();
		// The array is fetched first and then walked with EnumerateObjectArrayElements, which is
		// given the same member name.
		var productDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "productDetails");
		// The list is created before the loop, so an empty array gives an empty list rather than
		// null.
		returnValue.productDetails = new List<ReaderServerApiGetProductDetailsReturnValueProductDetails>();
		foreach(JsonData productDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, productDetailsArrayData, "productDetails")) {
			var productDetails = new ReaderServerApiGetProductDetailsReturnValueProductDetails();
			productDetails.productId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "productId");
			productDetails.productType = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.ProductType>(apiCall, productDetailsData, "productType");
			productDetails.name = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "name");
			productDetails.shortDescription = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "shortDescription");
			productDetails.longDescription = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "longDescription");
			productDetails.smallThumbnailUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "smallThumbnailUrl");
			productDetails.largeThumbnailUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "largeThumbnailUrl");
			productDetails.coverflowImageUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, productDetailsData, "coverflowImageUrl");
			productDetails.screenshotUrls = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, productDetailsData, "screenshotUrls");
			productDetails.releaseDate = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, productDetailsData, "releaseDate");
			productDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, productDetailsData, "lastModifiedTime");
			productDetails.availableDistributionChannels = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, productDetailsData, "availableDistributionChannels");
			// From here down, fields are read with the Optional helpers, apart from the required
			// block above, so store product codes, category, book or list link, subscription
			// numbers, price and tags can each be missing.
			productDetails.appleAppStoreProductCode = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, productDetailsData, "appleAppStoreProductCode");
			productDetails.googlePlayStoreProductCode = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, productDetailsData, "googlePlayStoreProductCode");
			productDetails.amazonAppstoreProductCode = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, productDetailsData, "amazonAppstoreProductCode");
			productDetails.ageCategory = ReaderServerApiCallSerializationHelpers.GetOptionalEnumMember<EnumTypes.AgeCategory>(apiCall, productDetailsData, "ageCategory");
			productDetails.bookId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, productDetailsData, "bookId");
			// The subscription duration and credits are read as optional integers; the units are
			// not defined here.
			productDetails.durationOfSubscriptionPeriod = ReaderServerApiCallSerializationHelpers.GetOptionalIntegerMember(apiCall, productDetailsData, "durationOfSubscriptionPeriod");
			productDetails.creditsPerSubscriptionPeriod = ReaderServerApiCallSerializationHelpers.GetOptionalIntegerMember(apiCall, productDetailsData, "creditsPerSubscriptionPeriod");
			productDetails.bookListId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, productDetailsData, "bookListId");
			productDetails.isFpsProduct = ReaderServerApiCallSerializationHelpers.GetOptionalBooleanMember(apiCall, productDetailsData, "isFpsProduct");
			// Price is read as an optional decimal, unlike the integer fields above.
			productDetails.price = ReaderServerApiCallSerializationHelpers.GetOptionalDecimalMember(apiCall, productDetailsData, "price");
			productDetails.tags = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, productDetailsData, "tags");
			returnValue.productDetails.Add(productDetails);
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// The same two-member shape as the other GetChanged parsers, though here the ID array is read
	/// before the timestamp.
	/// </summary>
	private ReaderServerApiGetChangedCuratedProductListsReturnValue ParseGetChangedCuratedProductListsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedCuratedProductListsReturnValue();
		returnValue.curatedProductListIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "curatedProductListIds");
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		
		return returnValue;
	}
	
	/// <summary>
	/// Walks curatedProductListDetails; every field on each element is read with a Required helper.
	/// </summary>
	private ReaderServerApiGetCuratedProductListDetailsReturnValue ParseGetCuratedProductListDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetCuratedProductListDetailsReturnValue();
		var curatedProductListDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "curatedProductListDetails");
		// Created before the loop, so an empty array gives an empty list.
		returnValue.curatedProductListDetails = new List<ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails>();
		foreach(JsonData curatedProductListDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, curatedProductListDetailsArrayData, "curatedProductListDetails")) {
			var curatedProductListDetails = new ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails();
			curatedProductListDetails.curatedProductListId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, curatedProductListDetailsData, "curatedProductListId");
			curatedProductListDetails.name = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, curatedProductListDetailsData, "name");
			curatedProductListDetails.handle = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, curatedProductListDetailsData, "handle");
			// Each list keeps its own productIds array, which can be matched against
			// GetProductDetails results.
			curatedProductListDetails.productIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, curatedProductListDetailsData, "productIds");
			curatedProductListDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, curatedProductListDetailsData, "lastModifiedTime");
			returnValue.curatedProductListDetails.Add(curatedProductListDetails);
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// Same shape as the curated-list parser: a required ID array and then an optional timestamp.
	/// </summary>
	private ReaderServerApiGetChangedMarketingSlotsReturnValue ParseGetChangedMarketingSlotsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedMarketingSlotsReturnValue();
		returnValue.marketingSlotIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "marketingSlotIds");
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		
		return returnValue;
	}
	
	/// <summary>
	/// Builds one detail object per marketingSlotDetails element; only the ID, handle and timestamp
	/// are required.
	/// </summary>
	private ReaderServerApiGetMarketingSlotDetailsReturnValue ParseGetMarketingSlotDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetMarketingSlotDetailsReturnValue();
		var marketingSlotDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "marketingSlotDetails");
		returnValue.marketingSlotDetails = new List<ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails>();
		foreach(JsonData marketingSlotDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, marketingSlotDetailsArrayData, "marketingSlotDetails")) {
			var marketingSlotDetails = new ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails();
			marketingSlotDetails.marketingSlotId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, marketingSlotDetailsData, "marketingSlotId");
			marketingSlotDetails.handle = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, marketingSlotDetailsData, "handle");
			marketingSlotDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, marketingSlotDetailsData, "lastModifiedTime");
			// The image URLs, productId and externalUrl below are all optional, so a slot may link
			// to a product, to an outside URL, or to neither.
			marketingSlotDetails.smallImageUrl = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, marketingSlotDetailsData, "smallImageUrl");
			marketingSlotDetails.largeImageUrl = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, marketingSlotDetailsData, "largeImageUrl");
			marketingSlotDetails.upsellImageUrl = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, marketingSlotDetailsData, "upsellImageUrl");
			marketingSlotDetails.productId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, marketingSlotDetailsData, "productId");
			marketingSlotDetails.externalUrl = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, marketingSlotDetailsData, "externalUrl");
			returnValue.marketingSlotDetails.Add(marketingSlotDetails);
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// Required bookIds and an optional lastModifiedTime, read in the same order as the products
	/// parser.
	/// </summary>
	private ReaderServerApiGetChangedBooksReturnValue ParseGetChangedBooksReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedBooksReturnValue();
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		returnValue.bookIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "bookIds");
		
		return returnValue;
	}
	
	/// <summary>
	/// Builds book details with optional nested revision objects; the full and sample blocks read
	/// the same eleven fields and should be changed together.
	/// </summary>
	private ReaderServerApiGetBookDetailsReturnValue ParseGetBookDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetBookDetailsReturnValue();
		var bookDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "bookDetails");
		// Created before the loop, so an empty bookDetails array gives an empty list.
		returnValue.bookDetails = new List<ReaderServerApiGetBookDetailsReturnValueBookDetails>();
		foreach(JsonData bookDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, bookDetailsArrayData, "bookDetails")) {
			var bookDetails = new ReaderServerApiGetBookDetailsReturnValueBookDetails();
			bookDetails.bookId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "bookId");
			bookDetails.name = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "name");
			bookDetails.shortDescription = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "shortDescription");
			bookDetails.longDescription = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "longDescription");
			bookDetails.smallThumbnailUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "smallThumbnailUrl");
			bookDetails.largeThumbnailUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "largeThumbnailUrl");
			bookDetails.coverflowImageUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookDetailsData, "coverflowImageUrl");
			bookDetails.screenshotUrls = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, bookDetailsData, "screenshotUrls");
			bookDetails.releaseDate = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, bookDetailsData, "releaseDate");
			bookDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, bookDetailsData, "lastModifiedTime");
			bookDetails.ageCategory = ReaderServerApiCallSerializationHelpers.GetOptionalEnumMember<EnumTypes.AgeCategory>(apiCall, bookDetailsData, "ageCategory");
			// A null result means the book has no full revision; the code then leaves
			// latestFullRevision unset instead of building an empty object.
			var latestFullRevisionData = ReaderServerApiCallSerializationHelpers.GetOptionalObjectMember(apiCall, bookDetailsData, "latestFullRevision");
			if(latestFullRevisionData != null) {
				// The nested object is created only inside this branch, and every field in it is
				// read with a Required helper.
				bookDetails.latestFullRevision = new ReaderServerApiGetBookDetailsReturnValueBookRevisionDetails();
				bookDetails.latestFullRevision.revisionId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestFullRevisionData, "revisionId");
				// Revision number, API version and both zip sizes are read as integers with the
				// Required helper.
				bookDetails.latestFullRevision.revisionNumber = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestFullRevisionData, "revisionNumber");
				bookDetails.latestFullRevision.revisionString = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestFullRevisionData, "revisionString");
				bookDetails.latestFullRevision.releaseDate = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, latestFullRevisionData, "releaseDate");
				bookDetails.latestFullRevision.releaseNotes = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestFullRevisionData, "releaseNotes");
				bookDetails.latestFullRevision.bookApiVersion = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestFullRevisionData, "bookApiVersion");
				bookDetails.latestFullRevision.sizeOfZip = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestFullRevisionData, "sizeOfZip");
				bookDetails.latestFullRevision.sizeOfInstalledZip = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestFullRevisionData, "sizeOfInstalledZip");
				bookDetails.latestFullRevision.bookVariantDeviceCategory = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.BookVariantDeviceCategory>(apiCall, latestFullRevisionData, "bookVariantDeviceCategory");
				bookDetails.latestFullRevision.bookVariantPlatform = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.BookVariantPlatform>(apiCall, latestFullRevisionData, "bookVariantPlatform");
				// The book engine is read as a string rather than through an enum helper, unlike
				// the device category and platform above it.
				bookDetails.latestFullRevision.bookVariantBookEngine = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestFullRevisionData, "bookVariantBookEngine");
			}
			// Handled exactly like the full revision: null leaves latestSampleRevision unset.
			var latestSampleRevisionData = ReaderServerApiCallSerializationHelpers.GetOptionalObjectMember(apiCall, bookDetailsData, "latestSampleRevision");
			if(latestSampleRevisionData != null) {
				// Mirrors the full-revision block field for field; only the source object and
				// target field differ.
				bookDetails.latestSampleRevision = new ReaderServerApiGetBookDetailsReturnValueBookRevisionDetails();
				bookDetails.latestSampleRevision.revisionId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestSampleRevisionData, "revisionId");
				bookDetails.latestSampleRevision.revisionNumber = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestSampleRevisionData, "revisionNumber");
				bookDetails.latestSampleRevision.revisionString = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestSampleRevisionData, "revisionString");
				bookDetails.latestSampleRevision.releaseDate = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, latestSampleRevisionData, "releaseDate");
				bookDetails.latestSampleRevision.releaseNotes = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestSampleRevisionData, "releaseNotes");
				bookDetails.latestSampleRevision.bookApiVersion = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestSampleRevisionData, "bookApiVersion");
				bookDetails.latestSampleRevision.sizeOfZip = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestSampleRevisionData, "sizeOfZip");
				bookDetails.latestSampleRevision.sizeOfInstalledZip = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, latestSampleRevisionData, "sizeOfInstalledZip");
				bookDetails.latestSampleRevision.bookVariantDeviceCategory = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.BookVariantDeviceCategory>(apiCall, latestSampleRevisionData, "bookVariantDeviceCategory");
				bookDetails.latestSampleRevision.bookVariantPlatform = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.BookVariantPlatform>(apiCall, latestSampleRevisionData, "bookVariantPlatform");
				bookDetails.latestSampleRevision.bookVariantBookEngine = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, latestSampleRevisionData, "bookVariantBookEngine");
			}
			// Tags are read after both revision blocks and are optional, as they are on products.
			bookDetails.tags = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, bookDetailsData, "tags");
			returnValue.bookDetails.Add(bookDetails);
		}
		
		return returnValue;
	}

	/// <summary>
	/// Required purchaseIds and an optional lastModifiedTime.
	/// </summary>
	private ReaderServerApiGetChangedUserPurchasesReturnValue ParseGetChangedUserPurchasesReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedUserPurchasesReturnValue();
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		returnValue.purchaseIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "purchaseIds");
		
		return returnValue;
	}
	
	/// <summary>
	/// One detail object per purchaseDetails element; state and type are required enums, while
	/// errorCode and errorMessage are optional.
	/// </summary>
	private ReaderServerApiGetUserPurchaseDetailsReturnValue ParseGetUserPurchaseDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetUserPurchaseDetailsReturnValue();
		var purchaseDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "purchaseDetails");
		returnValue.purchaseDetails = new List<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail>();
		foreach(JsonData purchaseDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, purchaseDetailsArrayData, "purchaseDetails")) {
			var purchaseDetails = new ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail();
			purchaseDetails.purchaseId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, purchaseDetailsData, "purchaseId");
			purchaseDetails.productId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, purchaseDetailsData, "productId");
			purchaseDetails.state = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.PurchaseState>(apiCall, purchaseDetailsData, "state");
			purchaseDetails.type = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.PurchaseType>(apiCall, purchaseDetailsData, "type");
			purchaseDetails.effectiveTransactionTimestamp = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, purchaseDetailsData, "effectiveTransactionTimestamp");
			purchaseDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, purchaseDetailsData, "lastModifiedTime");
			// The error code is parsed into the same PurchaseError enum that
			// CancelGooglePlayStorePurchase sends as reasonCode.
			purchaseDetails.errorCode = ReaderServerApiCallSerializationHelpers.GetOptionalEnumMember<EnumTypes.PurchaseError>(apiCall, purchaseDetailsData, "errorCode");
			purchaseDetails.errorMessage = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, purchaseDetailsData, "errorMessage");
			returnValue.purchaseDetails.Add(purchaseDetails);
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// Required ownershipIds and an optional lastModifiedTime.
	/// </summary>
	private ReaderServerApiGetChangedUserOwnershipRecordsReturnValue ParseGetChangedUserOwnershipRecordsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedUserOwnershipRecordsReturnValue();
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		returnValue.ownershipIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "ownershipIds");
		
		return returnValue;
	}
	
	/// <summary>
	/// Builds ownership details in which only the ID, type and timestamp are required.
	/// </summary>
	private ReaderServerApiGetUserOwnershipRecordDetailsReturnValue ParseGetUserOwnershipRecordDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetUserOwnershipRecordDetailsReturnValue();
		var ownershipDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "ownershipDetails");
		returnValue.ownershipDetails = new List<ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail>();
		foreach(JsonData ownershipDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, ownershipDetailsArrayData, "ownershipDetails")) {
			var ownershipDetails = new ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail();
			ownershipDetails.ownershipId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, ownershipDetailsData, "ownershipId");
			ownershipDetails.ownershipType = ReaderServerApiCallSerializationHelpers.GetRequiredEnumMember<EnumTypes.OwnershipType>(apiCall, ownershipDetailsData, "ownershipType");
			ownershipDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, ownershipDetailsData, "lastModifiedTime");
			// Which of the optional links below is present varies from record to record; each one
			// left out stays at its default.
			ownershipDetails.bookId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, ownershipDetailsData, "bookId");
			ownershipDetails.purchaseId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, ownershipDetailsData, "purchaseId");
			ownershipDetails.bookListId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, ownershipDetailsData, "bookListId");
			ownershipDetails.lastPurchaseId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, ownershipDetailsData, "lastPurchaseId");
			// The expiration time is an optional timestamp, unlike the required lastModifiedTime
			// above.
			ownershipDetails.lastExpirationTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, ownershipDetailsData, "lastExpirationTime");
			returnValue.ownershipDetails.Add(ownershipDetails);
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// Required bookListIds and an optional lastModifiedTime.
	/// </summary>
	private ReaderServerApiGetChangedBookListsReturnValue ParseGetChangedBookListsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetChangedBookListsReturnValue();
		returnValue.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetOptionalTimestampMember(apiCall, retValJsonData, "lastModifiedTime");
		returnValue.bookListIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, retValJsonData, "bookListIds");
		
		return returnValue;
	}
	
	/// <summary>
	/// One detail object per bookListDetails element; every field is required except ageCategory.
	/// </summary>
	private ReaderServerApiGetBookListDetailsReturnValue ParseGetBookListDetailsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetBookListDetailsReturnValue();
		var bookListDetailsArrayData = ReaderServerApiCallSerializationHelpers.GetRequiredArrayMember(apiCall, retValJsonData, "bookListDetails");
		returnValue.bookListDetails = new List<ReaderServerApiGetBookListDetailsReturnValueBookListDetail>();
		foreach(JsonData bookListDetailsData in ReaderServerApiCallSerializationHelpers.EnumerateObjectArrayElements(apiCall, bookListDetailsArrayData, "bookListDetails")) {
			var bookListDetails = new ReaderServerApiGetBookListDetailsReturnValueBookListDetail();
			bookListDetails.bookListId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "bookListId");
			// Each book list carries its own array of book IDs, which can be passed to
			// GetBookDetails.
			bookListDetails.bookIds = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, bookListDetailsData, "bookIds");
			bookListDetails.name = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "name");
			bookListDetails.shortDescription = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "shortDescription");
			bookListDetails.longDescription = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "longDescription");
			bookListDetails.smallThumbnailUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "smallThumbnailUrl");
			bookListDetails.largeThumbnailUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "largeThumbnailUrl");
			bookListDetails.coverflowImageUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, bookListDetailsData, "coverflowImageUrl");
			bookListDetails.screenshotUrls = ReaderServerApiCallSerializationHelpers.GetRequiredStringArrayMember(apiCall, bookListDetailsData, "screenshotUrls");
			bookListDetails.releaseDate = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, bookListDetailsData, "releaseDate");
			bookListDetails.lastModifiedTime = ReaderServerApiCallSerializationHelpers.GetRequiredTimestampMember(apiCall, bookListDetailsData, "lastModifiedTime");
			bookListDetails.ageCategory = ReaderServerApiCallSerializationHelpers.GetOptionalEnumMember<EnumTypes.AgeCategory>(apiCall, bookListDetailsData, "ageCategory");
			returnValue.bookListDetails.Add(bookListDetails);
		}
		
		return returnValue;
	}

	/// <summary>
	/// The returned purchaseId is required.
	/// </summary>
	private ReaderServerApiInitiateFreePurchaseReturnValue ParseInitiateFreePurchaseReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiInitiateFreePurchaseReturnValue();
		returnValue.purchaseId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "purchaseId");
		
		return returnValue;
	}
	
	/// <summary>
	/// purchaseId is required and returnUrl is optional, so callers must handle a null returnUrl.
	/// </summary>
	private ReaderServerApiInitiateAmazonFpsPurchaseReturnValue ParseInitiateAmazonFpsPurchaseReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiInitiateAmazonFpsPurchaseReturnValue();
		returnValue.purchaseId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "purchaseId");
		returnValue.returnUrl = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, retValJsonData, "returnUrl");
		
		return returnValue;
	}
	
	/// <summary>
	/// Ignores retValJsonData and returns an empty object; this parser only gives the call a typed
	/// result.
	/// </summary>
	private ReaderServerApiCancelPendingFpsPurchaseReturnValue ParseCancelPendingFpsPurchaseReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiCancelPendingFpsPurchaseReturnValue();
		
		return returnValue;
	}
	
	/// <summary>
	/// Both purchaseId and purchaseDeveloperPayload are required.
	/// </summary>
	private ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue ParseInitiateGooglePlayStorePurchaseReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue();
		returnValue.purchaseId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "purchaseId");
		returnValue.purchaseDeveloperPayload = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "purchaseDeveloperPayload");
		
		return returnValue;
	}
	
	/// <summary>
	/// Ignores the JSON; a new empty object is returned on each call.
	/// </summary>
	private ReaderServerApiCancelGooglePlayStorePurchaseReturnValue ParseCancelGooglePlayStorePurchaseReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiCancelGooglePlayStorePurchaseReturnValue();
		
		return returnValue;
	}
	
	/// <summary>
	/// Reads nothing, so the typed result holds no verification outcome.
	/// </summary>
	private ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue ParseVerifyGooglePlayStorePurchaseReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue();
		
		return returnValue;
	}
	
	/// <summary>
	/// Same empty-result pattern as the verify parser.
	/// </summary>
	private ReaderServerApiRetryGooglePlayStorePurchaseVerificationReturnValue ParseRetryGooglePlayStorePurchaseVerificationReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiRetryGooglePlayStorePurchaseVerificationReturnValue();
		
		return returnValue;
	}
	
	/// <summary>
	/// Returns an empty object whatever the response holds.
	/// </summary>
	private ReaderServerApiCancelGooglePlayStoreSubscriptionReturnValue ParseCancelGooglePlayStoreSubscriptionReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiCancelGooglePlayStoreSubscriptionReturnValue();
		
		return returnValue;
	}
	
	/// <summary>
	/// The download URL is required; fetching it is left to the caller.
	/// </summary>
	private ReaderServerApiRequestBookDataDownloadReturnValue ParseRequestBookDataDownloadReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiRequestBookDataDownloadReturnValue();
		returnValue.bookDataUrl = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "bookDataUrl");
		
		return returnValue;
	}
	
	/// <summary>
	/// The balance is read as a required integer.
	/// </summary>
	private ReaderServerApiGetUserCreditBalanceReturnValue ParseGetUserCreditBalanceReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiGetUserCreditBalanceReturnValue();
		returnValue.creditBalance = ReaderServerApiCallSerializationHelpers.GetRequiredIntegerMember(apiCall, retValJsonData, "creditBalance");
		
		return returnValue;
	}
	
	/// <summary>
	/// Reads the same two required members as the anonymous-account and login parsers.
	/// </summary>
	private ReaderServerApiUpgradeAnonToLoginUserReturnValue ParseUpgradeAnonToLoginUserReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiUpgradeAnonToLoginUserReturnValue();
		returnValue.userUuid = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "userUuid");
		returnValue.sessionId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "sessionId");

		return returnValue;
	}

	/// <summary>
	/// userUuid and sessionId are both required; the session is returned, not stored.
	/// </summary>
	private ReaderServerApiAuthenticateWithEmailReturnValue ParseAuthenticateWithEmailReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiAuthenticateWithEmailReturnValue();
		returnValue.userUuid = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "userUuid");
		returnValue.sessionId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "sessionId");

		return returnValue;
	}
	
	/// <summary>
	/// Same shape as the login parsers, so a password change also returns a session ID that the
	/// caller may need to store.
	/// </summary>
	private ReaderServerApiChangeUserPasswordReturnValue ParseChangeUserPasswordReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiChangeUserPasswordReturnValue();
		returnValue.userUuid = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "userUuid");
		returnValue.sessionId = ReaderServerApiCallSerializationHelpers.GetRequiredStringMember(apiCall, retValJsonData, "sessionId");

		return returnValue;
	}
	
	/// <summary>
	/// Ignores the JSON and returns an empty object.
	/// </summary>
	private ReaderServerApiResetUserPasswordReturnValue ParseResetUserPasswordReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiResetUserPasswordReturnValue();

		return returnValue;
	}

	/// <summary>
	/// The upload's response is not read.
	/// </summary>
	private ReaderServerApiUploadBookReadStatisticsReturnValue ParseUploadBookReadStatisticsReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiUploadBookReadStatisticsReturnValue();

		return returnValue;
	}
	
	/// <summary>
	/// Unlike the initiate-purchase parsers, purchaseId is read as optional here.
	/// </summary>
	private ReaderServerApiApplyPromoCodeReturnValue ParseApplyPromoCodeReturnValue(ReaderServerApiCall apiCall, JsonData retValJsonData)
	{
		var returnValue = new ReaderServerApiApplyPromoCodeReturnValue();
		returnValue.purchaseId = ReaderServerApiCallSerializationHelpers.GetOptionalStringMember(apiCall, retValJsonData, "purchaseId");
		
		return returnValue;
	}
	
	
	
	
	// Private methods to assist with setup
	
	private TypedReaderServerApiCall<TReturn> CreateTypedReaderServerApiCall<TReturn>(string apiCallName, TypedReaderServerApiCall<TReturn>.ReturnValueParserDelegate returnValueParserDelegate)
	{
		// A bare null cannot convert to bool, so this resolves to the IDictionary overload and
		// then to addSessionIdToParameters true; calls made this way require SessionId.
		return CreateTypedReaderServerApiCall<TReturn>(apiCallName, null, returnValueParserDelegate);
	}

    /// <summary>
    /// Lets a call with no parameters skip the session ID; with false, the call object receives
    /// null parameters.
    /// </summary>
    private TypedReaderServerApiCall<TReturn> CreateTypedReaderServerApiCall<TReturn>(string apiCallName, bool addSessionIdToParameters, TypedReaderServerApiCall<TReturn>.ReturnValueParserDelegate returnValueParserDelegate)
	{
		// The null parameters go to the four-argument overload, which creates a table only when
		// the session ID has to be added.
		return CreateTypedReaderServerApiCall<TReturn>(apiCallName, null, addSessionIdToParameters, returnValueParserDelegate);
	}

    /// <summary>
    /// Default used by nearly every request method, always asking for the session ID to be added.
    /// </summary>
    private TypedReaderServerApiCall<TReturn> CreateTypedReaderServerApiCall<TReturn>(string apiCallName, IDictionary parameters, TypedReaderServerApiCall<TReturn>.ReturnValueParserDelegate returnValueParserDelegate)
	{
		// Passes true, so callers who need no session must use the bool overload instead.
		return CreateTypedReaderServerApiCall<TReturn>(apiCallName, parameters, true, returnValueParserDelegate);
	}

    /// <summary>
    /// The one place where call objects are created: it optionally adds the session ID and then
    /// captures serverUrl, apiVersion and the parser.
    /// </summary>
    private TypedReaderServerApiCall<TReturn> CreateTypedReaderServerApiCall<TReturn>(string apiCallName, IDictionary parameters, bool addSessionIdToParameters, TypedReaderServerApiCall<TReturn>.ReturnValueParserDelegate returnValueParserDelegate)
	{
		if(addSessionIdToParameters) {
			// A table is created only on the session path; with the flag false, a null table goes
			// through unchanged.
			if(parameters == null) {
				parameters = new Hashtable();
			}
			// Checked before the Add below, so when it throws, a table supplied by the caller is
			// left unchanged.
			if(SessionId == null) {
				throw new InvalidOperationException("Trying to invoke a reader server API call that requires a session ID, but no session ID has been set");
			}
			// This changes the caller's table; because the table is an IDictionary, adding a key
			// that already exists throws ArgumentException, so request methods must not put their
			// own "sessionId" entry in it.
			parameters.Add("sessionId", SessionId);
		}

		// The current serverUrl and apiVersion strings are passed in now, so a later setServerHost
		// does not affect this call.
		return new TypedReaderServerApiCall<TReturn>(coroutineManager, serverUrl, apiVersion, apiCallName, parameters, returnValueParserDelegate);	
	}

	/// <summary>
	/// Represents a query to the server API that returns a typed object.
	/// </summary>
	public class TypedReaderServerApiCall<TReturn> {

		/// <summary>
		/// The untyped call that does the transport; this wrapper adds only the parsing step.
		/// </summary>
		private ReaderServerApiCall readerServerApiCall;
		/// <summary>
		/// Chosen by the manager for each API name; it decides which members of the JSON are read.
		/// </summary>
		private ReturnValueParserDelegate returnValueParserDelegate;

		/// <summary>
		/// Create a new TypedReaderServerApiCall from the provided parameters.
		/// </summary>
		/// <param name="coroutineManager">A reference to the CoroutineManager you will use to launch this query.</param> 
		/// <param name="serverUrl">The base URL to use to communicate with the reader API, including scheme, host, and path.</param> 
		/// <param name="apiVersion">The version of the reader API you wish to use to communicate with the server. Check the server documentation for valid values.</param> 
		/// <param name="apiCallName">Name of the API method to invoke.</param> 
		/// <param name="returnValueParserDelegate">The method that will convert the JSON return value received from the server into the appropriate format.</param> 
		public TypedReaderServerApiCall(CoroutineManager coroutineManager, string serverUrl, string apiVersion, string apiCallName, ReturnValueParserDelegate returnValueParserDelegate)
			: this(coroutineManager, serverUrl, apiVersion, apiCallName, null, returnValueParserDelegate)
		{
		}

		/// <summary>
		/// Create a new TypedReaderServerApiCall from the provided parameters.
		/// </summary>
		/// <param name="coroutineManager">A reference to the CoroutineManager you will use to launch this query.</param> 
		/// <param name="serverUrl">The base URL to use to communicate with the reader API, including scheme, host, and path.</param> 
		/// <param name="apiVersion">The version of the reader API you wish to use to communicate with the server. Check the server documentation for valid values.</param> 
		/// <param name="apiCallName">Name of the API method to invoke.</param> 
		/// <param name="parameters">Parameters the API method requires.</param> 
		/// <param name="returnValueParserDelegate">The method that will convert the JSON return value received from the server into the appropriate format.</param> 
		public TypedReaderServerApiCall(CoroutineManager coroutineManager, string serverUrl, string apiVersion, string apiCallName, IDictionary parameters, ReturnValueParserDelegate returnValueParserDelegate)
		{
			// The parameters go to the untyped call; the parser is stored without a null check, so
			// a null parser only fails when a value is requested.
			readerServerApiCall = new ReaderServerApiCall(coroutineManager, serverUrl, apiVersion, apiCallName, parameters);
			// Kept for GetReturnValue and LaunchSynchronously, which both run it over the JsonData
			// from the untyped call.
			this.returnValueParserDelegate = returnValueParserDelegate;
		}

		/// <summary>
		/// Launches the asynchronous interaction with the remote service over HTTP.
		/// </summary>
		/// <returns>Returns a coroutine. Yield return this coroutine to wait for the remote call to complete.</returns>
		/// <example>
		/// <code>
		/// ReaderServerApiCallManager apiManager = new ReaderServerApiCallManager(this, "api.reader.example", "1.1.0");
		/// var apiCall = apiManager.GetChangedProducts(null);
		/// yield apiCall.LaunchAsCoroutine();
		/// var returnValue = apiCall.GetReturnValue();
		/// </code>
		/// </example>
		public Coroutine LaunchAsCoroutine()
		{
			// The coroutine comes straight from the untyped call; GetReturnValue should be called
			// only after yielding on it.
			return readerServerApiCall.LaunchAsCoroutine();
		}

		/// <summary>
		/// Deserializes and returns a typed value from the result of the asynchronous api call.
		/// </summary>
		/// <returns>The return value of the call as a C# object/value.</returns>
		/// <example>
		/// <code>
		/// ReaderServerApiCallManager apiManager = new ReaderServerApiCallManager(this, "api.reader.example", "1.1.0");
		/// var apiCall = apiManager.GetChangedProducts(null);
		/// yield apiCall.LaunchAsCoroutine();
		/// var returnValue = apiCall.GetReturnValue();
		/// </code>
		/// </example>
		public TReturn GetReturnValue()
		{
			// The parser runs on every call to this method, so each call builds a new typed object
			// from the same JsonData.
			JsonData retValJsonData = readerServerApiCall.GetReturnValue();
			// The untyped call object is passed to the parser along with the data, and the parser
			// forwards it to each helper.
			return returnValueParserDelegate.Invoke(readerServerApiCall, retValJsonData);
		}
		
		/// <summary>
		/// Runs the call without a coroutine and parses its result straight away, combining launch
		/// and GetReturnValue in one step; the result is parsed once, when the call returns.
		/// </summary>
		public TReturn LaunchSynchronously()
		{
			// Uses the JsonData returned directly by the synchronous launch rather than calling
			// GetReturnValue on the untyped call.
			JsonData retValJsonData = readerServerApiCall.LaunchSynchronously();
			// Same parser as GetReturnValue, so both paths give the same typed result for the same
			// response.
			return returnValueParserDelegate.Invoke(readerServerApiCall, retValJsonData);
		}

		/// <summary>
		/// A function to convert the API call's return value from a LitJson.JsonData blob to a typed C# value.
		/// </summary>
		public delegate TReturn ReturnValueParserDelegate(ReaderServerApiCall apiCall, JsonData retValJsonData);
	}
}
