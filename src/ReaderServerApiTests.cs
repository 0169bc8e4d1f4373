/*
 * Runs manual integration checks against a remote reader server API as Unity coroutines, logging
 * each result with Debug.Log instead of asserting on it. Every test sets the process-wide
 * certificate policy, builds calls for one shared URL and API version, yields on each launch, and
 * only then reads the return value. The typed tests repeat one chain: create an anonymous account,
 * store its session id on a ReaderServerApiCallManager, request changed ids with no time, fetch
 * details for those ids, then request changes again with the returned lastModifiedTime. The first
 * test uses the untyped ReaderServerApiCall with raw JsonData and also exercises the
 * ReaderServerApiException path. The calls must run in the written order, because later calls take
 * their inputs from earlier results.
 */
using System;
using System.Net;
using System.Collections;
using UnityEngine;
using LitJson;

/// <summary>
/// Holds only two constants and a set of static coroutine tests, so tests share no instance state.
/// Each test builds its own manager and its own anonymous account, which lets any one of them run
/// alone. The only state they touch in common is ServicePointManager.CertificatePolicy, which each
/// one sets again itself.
/// </summary>
internal class ReaderServerApiTests {
	/// <summary>
	/// Every test passes this endpoint and ApiVersion to either ReaderServerApiCall or
	/// ReaderServerApiCallManager, so editing these two constants points all tests at a different
	/// server or API version at once.
	/// </summary>
	private const string ServerUrl = "https://reader-server.example/reader/control/xmlrpc";
	private const string ApiVersion = "v1";
	
	/// <summary>
	/// Has nothing to set up, because every test in the class is static and reads only the
	/// constants above.
	/// </summary>
	public ReaderServerApiTests() {
	}

	/// <summary>
	/// Works one level below the other tests, on the untyped ReaderServerApiCall. The method name
	/// goes in as a plain string and the parameters as a Hashtable. Because no manager is used, the
	/// session id from the first response has to be copied into the second call's Hashtable by
	/// hand. Like every test here, it only makes progress while a coroutine runner iterates the
	/// returned IEnumerator.
	/// </summary>
	public static IEnumerator TestBasicReaderServerApiCall(CoroutineManager coroutineManager) {	
		Debug.Log("Running TestBasicReaderServerApiCall...");
		// CertificatePolicy is a static ServicePointManager property, so this assignment applies
		// to every later HTTPS request made through System.Net in the process, not just this
		// test's calls. It is set before the first call is built.
		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();

		/* test basic api call */
		ReaderServerApiCall apiCall = new ReaderServerApiCall(coroutineManager, ServerUrl, ApiVersion, "createAndAuthenticateAnonymousAccount");
		// The return value is read only after the coroutine resumes from this yield. Reading it
		// before the launched call has run would leave nothing to read.
		yield return apiCall.LaunchAsCoroutine();
		
		// Unlike the typed calls, this returns the raw LitJson JsonData. Fields must therefore be
		// reached by string key and cast, as the next call does with "sessionId".
		JsonData retVal = apiCall.GetReturnValue();
		// Casting JsonData to IDictionary and enumerating it lists the top-level key/value pairs.
		// This works only when the response is a JSON object. For an array or a scalar the
		// enumeration is not valid.
		foreach(DictionaryEntry de in (IDictionary)retVal) {
			Debug.Log(String.Format("{0}: {1}", de.Key, de.Value));
		}
		Debug.Log(retVal);
		
		/* test error handling */
		ReaderServerApiCall errorApiCall = new ReaderServerApiCall(coroutineManager, ServerUrl, ApiVersion, "getChangedProducts", new Hashtable() {{"sessionId", (string)retVal["sessionId"]}, {"lastModifiedTime", "foo"}});
		yield return errorApiCall.LaunchAsCoroutine();
		
		// Only ReaderServerApiException is caught and logged. If GetReturnValue returns normally,
		// its result is discarded and nothing is logged. Any other exception type leaves the
		// coroutine, so the closing log line is not reached.
		try {
			JsonData errorRetVal = errorApiCall.GetReturnValue();
		} catch(ReaderServerApiException e) {
			Debug.Log(e);
		}

		// This is reached only when neither call's GetReturnValue threw an exception other than
		// ReaderServerApiException.
		Debug.Log("Done running TestBasicReaderServerApiCall.");
	}

	/// <summary>
	/// Runs the smallest typed round trip, one CreateAndAuthenticateAnonymousAccount call through
	/// the manager. The other typed tests repeat this exact prelude before their own calls, so a
	/// failure here would also break them.
	/// </summary>
	public static IEnumerator TestCreateAndAuthenticateAnonymousAccountReaderServerApiCall(CoroutineManager coroutineManager) {
		Debug.Log("Running TestCreateAndAuthenticateAnonymousAccountReaderServerApiCall...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		// The manager keeps the coroutine manager, URL and version, and hands out
		// TypedReaderServerApiCall objects. No session id is set here, because account creation
		// comes before there is one.
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> apiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return apiCall.LaunchAsCoroutine();
		// The typed GetReturnValue gives an object with userUuid and sessionId fields, so no
		// JsonData key lookup or cast is needed, unlike in the first test.
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue retVal = apiCall.GetReturnValue();
		
		Debug.Log(retVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", retVal.userUuid, retVal.sessionId));
		
		Debug.Log("Done running TestCreateAndAuthenticateAnonymousAccountReaderServerApiCall.");
	}

	/// <summary>
	/// Covers products with the chain shared by the catalogue tests. Account creation sets
	/// SessionId. GetChangedProducts with no time returns ids and a lastModifiedTime. Those ids
	/// feed GetProductDetails. That lastModifiedTime feeds a second GetChangedProducts. Each step
	/// is yielded before its result is read, so the steps cannot be reordered.
	/// </summary>
	public static IEnumerator TestGetProductsReaderServerApiCalls(CoroutineManager coroutineManager) {
		Debug.Log("Running TestGetProductsReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		// SessionId is set on the manager before any of the following calls are created or
		// launched. The later calls therefore see it whether the manager reads it when building a
		// call or when launching one.
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;

		/* test get changed products api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedProductsReturnValue> getChangedProductsApiCall = readerServerApiCallManager.GetChangedProducts();
		yield return getChangedProductsApiCall.LaunchAsCoroutine();
		ReaderServerApiGetChangedProductsReturnValue getChangedProductsRetVal = getChangedProductsApiCall.GetReturnValue();

		Debug.Log(getChangedProductsRetVal);
		// The \n splits the log into two lines: the time, then the ids passed to StringUtils.Join
		// with ", " as the separator, wrapped in literal brackets.
		Debug.Log(String.Format("lastModifiedTime = {0}\nproductIds = [{1}]", getChangedProductsRetVal.lastModifiedTime, StringUtils.Join(", ", getChangedProductsRetVal.productIds)));

		/* test get product details api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetProductDetailsReturnValue> getProductDetailsApiCall = readerServerApiCallManager.GetProductDetails(getChangedProductsRetVal.productIds);
		yield return getProductDetailsApiCall.LaunchAsCoroutine();
		ReaderServerApiGetProductDetailsReturnValue getProductDetailsRetVal = getProductDetailsApiCall.GetReturnValue();

		// JsonMapper.ToJson serializes the typed details object back to JSON text for the log, so
		// every mapped field shows without a separate format line for each.
		Debug.Log(JsonMapper.ToJson(getProductDetailsRetVal));

		/* test get changed products api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedProductsReturnValue> getChangedProductsApiCall2 = readerServerApiCallManager.GetChangedProducts(getChangedProductsRetVal.lastModifiedTime);
		yield return getChangedProductsApiCall2.LaunchAsCoroutine();
		ReaderServerApiGetChangedProductsReturnValue getChangedProductsRetVal2 = getChangedProductsApiCall2.GetReturnValue();

		Debug.Log(getChangedProductsRetVal2);
		Debug.Log(String.Format("lastModifiedTime = {0}\nproductIds = [{1}]", getChangedProductsRetVal2.lastModifiedTime, StringUtils.Join(", ", getChangedProductsRetVal2.productIds)));

		Debug.Log("Done running TestGetProductsReaderServerApiCalls.");
	}

	/// <summary>
	/// Repeats the product chain for curated product lists: account and SessionId first, then
	/// GetChangedCuratedProductLists with no time, GetCuratedProductListDetails for the returned
	/// curatedProductListIds, and finally GetChangedCuratedProductLists again with the returned
	/// lastModifiedTime.
	/// </summary>
	public static IEnumerator TestGetCuratedProductListsReaderServerApiCalls(CoroutineManager coroutineManager) {
		Debug.Log("Running TestGetCuratedProductListsReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;
		
		/* test get changed api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedCuratedProductListsReturnValue> getChangedApiCall = readerServerApiCallManager.GetChangedCuratedProductLists();
		yield return getChangedApiCall.LaunchAsCoroutine();
		ReaderServerApiGetChangedCuratedProductListsReturnValue getChangedRetVal = getChangedApiCall.GetReturnValue();

		Debug.Log(getChangedRetVal);
		Debug.Log(String.Format("lastModifiedTime = {0}\nproductIds = [{1}]", getChangedRetVal.lastModifiedTime, StringUtils.Join(", ", getChangedRetVal.curatedProductListIds)));

		/* test get details api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetCuratedProductListDetailsReturnValue> getDetailsApiCall = readerServerApiCallManager.GetCuratedProductListDetails(getChangedRetVal.curatedProductListIds);
		yield return getDetailsApiCall.LaunchAsCoroutine();
		ReaderServerApiGetCuratedProductListDetailsReturnValue getDetailsRetVal = getDetailsApiCall.GetReturnValue();

		Debug.Log(JsonMapper.ToJson(getDetailsRetVal));

		/* test get changed api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedCuratedProductListsReturnValue> getChangedApiCall2 = readerServerApiCallManager.GetChangedCuratedProductLists(getChangedRetVal.lastModifiedTime);
		yield return getChangedApiCall2.LaunchAsCoroutine();
		ReaderServerApiGetChangedCuratedProductListsReturnValue getChangedRetVal2 = getChangedApiCall2.GetReturnValue();

		Debug.Log(getChangedRetVal2);
		Debug.Log(String.Format("lastModifiedTime = {0}\nproductIds = [{1}]", getChangedRetVal2.lastModifiedTime, StringUtils.Join(", ", getChangedRetVal2.curatedProductListIds)));

		Debug.Log("Done running TestGetCuratedProductListsReaderServerApiCalls.");
	}

	/// <summary>
	/// Repeats the chain for books. It differs from the product chain only in the details step,
	/// which takes a device category and a platform in addition to the bookIds from the changes
	/// result.
	/// </summary>
	public static IEnumerator TestGetBooksReaderServerApiCalls(CoroutineManager coroutineManager) {	
		Debug.Log("Running TestGetBooksReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;
		
		/* test get changed books api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedBooksReturnValue> getChangedBooksApiCall = readerServerApiCallManager.GetChangedBooks();
		yield return getChangedBooksApiCall.LaunchAsCoroutine();
		ReaderServerApiGetChangedBooksReturnValue getChangedBooksRetVal = getChangedBooksApiCall.GetReturnValue();

		Debug.Log(getChangedBooksRetVal);
		Debug.Log(String.Format("lastModifiedTime = {0}\nbookIds = [{1}]", getChangedBooksRetVal.lastModifiedTime, StringUtils.Join(", ", getChangedBooksRetVal.bookIds)));

		/* test get book details api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetBookDetailsReturnValue> getBookDetailsApiCall = readerServerApiCallManager.GetBookDetails(getChangedBooksRetVal.bookIds, EnumTypes.BookVariantDeviceCategory.TABLET, EnumTypes.BookVariantPlatform.ANDROID);
		yield return getBookDetailsApiCall.LaunchAsCoroutine();
		ReaderServerApiGetBookDetailsReturnValue getBookDetailsRetVal = getBookDetailsApiCall.GetReturnValue();

		Debug.Log(JsonMapper.ToJson(getBookDetailsRetVal));

		/* test get changed books api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedBooksReturnValue> getChangedBooksApiCall2 = readerServerApiCallManager.GetChangedBooks(getChangedBooksRetVal.lastModifiedTime);
		yield return getChangedBooksApiCall2.LaunchAsCoroutine();
		ReaderServerApiGetChangedBooksReturnValue getChangedBooksRetVal2 = getChangedBooksApiCall2.GetReturnValue();

		Debug.Log(getChangedBooksRetVal2);
		Debug.Log(String.Format("lastModifiedTime = {0}\nbookIds = [{1}]", getChangedBooksRetVal2.lastModifiedTime, StringUtils.Join(", ", getChangedBooksRetVal2.bookIds)));

		Debug.Log("Done running TestGetBooksReaderServerApiCalls.");
	}

	/// <summary>
	/// Repeats the chain for book lists: GetChangedBookLists with no time, GetBookListDetails for
	/// the returned bookListIds, then GetChangedBookLists with the returned lastModifiedTime, all
	/// after the anonymous account's session id is set.
	/// </summary>
	public static IEnumerator TestGetBooksListReaderServerApiCalls(CoroutineManager coroutineManager) {
		Debug.Log("Running TestGetBooksListReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;
		
		/* test get changed book lists api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedBookListsReturnValue> getChangedBooksListApiCall = readerServerApiCallManager.GetChangedBookLists();
		yield return getChangedBooksListApiCall.LaunchAsCoroutine();
		ReaderServerApiGetChangedBookListsReturnValue getChangedBooksListRetVal = getChangedBooksListApiCall.GetReturnValue();

		Debug.Log(getChangedBooksListRetVal);
		Debug.Log(String.Format("lastModifiedTime = {0}\nbookListIds = [{1}]", getChangedBooksListRetVal.lastModifiedTime, StringUtils.Join(", ", getChangedBooksListRetVal.bookListIds)));

		/* test get book list details api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetBookListDetailsReturnValue> getBookListDetailsApiCall = readerServerApiCallManager.GetBookListDetails(getChangedBooksListRetVal.bookListIds);
		yield return getBookListDetailsApiCall.LaunchAsCoroutine();
		ReaderServerApiGetBookListDetailsReturnValue getBookListDetailsRetVal = getBookListDetailsApiCall.GetReturnValue();

		Debug.Log(JsonMapper.ToJson(getBookListDetailsRetVal));

		/* test get changed book lists api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedBookListsReturnValue> getChangedBooksListApiCall2 = readerServerApiCallManager.GetChangedBookLists(getChangedBooksListRetVal.lastModifiedTime);
		yield return getChangedBooksListApiCall2.LaunchAsCoroutine();
		ReaderServerApiGetChangedBookListsReturnValue getChangedBooksListRetVal2 = getChangedBooksListApiCall2.GetReturnValue();

		Debug.Log(getChangedBooksListRetVal2);
		Debug.Log(String.Format("lastModifiedTime = {0}\nbookListIdss = [{1}]", getChangedBooksListRetVal2.lastModifiedTime, StringUtils.Join(", ", getChangedBooksListRetVal2.bookListIds)));

		Debug.Log("Done running TestGetBooksListReaderServerApiCalls.");
	}
	
	/// <summary>
	/// Adds one step to the usual chain. After the session is set, InitiateFreePurchase runs and is
	/// yielded before GetChangedUserPurchases is built. This means the changes query for the new
	/// account is sent only after the purchase call has finished.
	/// </summary>
	public static IEnumerator TestGetUserPurchasesReaderServerApiCalls(CoroutineManager coroutineManager) {	
		Debug.Log("Running TestGetUserPurchasesReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;
		
		/* create free book purchase */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiInitiateFreePurchaseReturnValue> InitiateFreePurchaseApiCall = readerServerApiCallManager.InitiateFreePurchase("6c8d5268-17cb-498a-8b8d-77fd404f0d5d");
		yield return InitiateFreePurchaseApiCall.LaunchAsCoroutine();
		ReaderServerApiInitiateFreePurchaseReturnValue initiateFreePurchaseRetVal = InitiateFreePurchaseApiCall.GetReturnValue();

		Debug.Log(initiateFreePurchaseRetVal);
		Debug.Log(String.Format("purchaseId = {0}", initiateFreePurchaseRetVal.purchaseId));
		
		/* test get changed purchases api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedUserPurchasesReturnValue> getChangedUserPurchasesApiCall = readerServerApiCallManager.GetChangedUserPurchases();
		yield return getChangedUserPurchasesApiCall.LaunchAsCoroutine();
		ReaderServerApiGetChangedUserPurchasesReturnValue getChangedUserPurchasesRetVal = getChangedUserPurchasesApiCall.GetReturnValue();

		Debug.Log(getChangedUserPurchasesRetVal);
		Debug.Log(String.Format("lastModifiedTime = {0}\npurchaseIds = [{1}]", getChangedUserPurchasesRetVal.lastModifiedTime, StringUtils.Join(", ", getChangedUserPurchasesRetVal.purchaseIds)));

		
		/* test get purchase details api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetUserPurchaseDetailsReturnValue> getUserPurchaseDetailssApiCall = readerServerApiCallManager.GetUserPurchaseDetails(getChangedUserPurchasesRetVal.purchaseIds);
		yield return getUserPurchaseDetailssApiCall.LaunchAsCoroutine();
		ReaderServerApiGetUserPurchaseDetailsReturnValue getUserPurchaseDetailsRetVal = getUserPurchaseDetailssApiCall.GetReturnValue();

		Debug.Log(JsonMapper.ToJson(getUserPurchaseDetailsRetVal));

		
		/* test get changed purchases api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedUserPurchasesReturnValue> getChangedUserPurchasesApiCall2 = readerServerApiCallManager.GetChangedUserPurchases(getChangedUserPurchasesRetVal.lastModifiedTime);
		yield return getChangedUserPurchasesApiCall2.LaunchAsCoroutine();
		ReaderServerApiGetChangedUserPurchasesReturnValue getChangedUserPurchasesRetVal2 = getChangedUserPurchasesApiCall2.GetReturnValue();

		Debug.Log(getChangedUserPurchasesRetVal2);
		Debug.Log(String.Format("lastModifiedTime = {0}\npurchaseIds = [{1}]", getChangedUserPurchasesRetVal2.lastModifiedTime, StringUtils.Join(", ", getChangedUserPurchasesRetVal2.purchaseIds)));

		Debug.Log("Done running TestGetUserPurchasesReaderServerApiCalls.");
	}
	
	/// <summary>
	/// Same prelude and free purchase as the purchases test, but the chain then queries ownership
	/// records: GetChangedUserOwnershipRecords with no time, GetUserOwnershipRecordDetails for the
	/// returned ownershipIds, and the changes query again with the returned lastModifiedTime.
	/// </summary>
	public static IEnumerator TestGetUserOwnershipRecordsReaderServerApiCalls(CoroutineManager coroutineManager) {	
		Debug.Log("Running TestGetUserOwnershipRecordsReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;
		
		/* create free book purchase */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiInitiateFreePurchaseReturnValue> InitiateFreePurchaseApiCall = readerServerApiCallManager.InitiateFreePurchase("6c8d5268-17cb-498a-8b8d-77fd404f0d5d");
		yield return InitiateFreePurchaseApiCall.LaunchAsCoroutine();
		ReaderServerApiInitiateFreePurchaseReturnValue initiateFreePurchaseRetVal = InitiateFreePurchaseApiCall.GetReturnValue();

		Debug.Log(initiateFreePurchaseRetVal);
		Debug.Log(String.Format("purchaseId = {0}", initiateFreePurchaseRetVal.purchaseId));
		
		/* test get changed ownership records api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedUserOwnershipRecordsReturnValue> getChangedUserOwnershipRecordsApiCall = readerServerApiCallManager.GetChangedUserOwnershipRecords();
		yield return getChangedUserOwnershipRecordsApiCall.LaunchAsCoroutine();
		ReaderServerApiGetChangedUserOwnershipRecordsReturnValue getChangedUserOwnershipRecordsRetVal = getChangedUserOwnershipRecordsApiCall.GetReturnValue();

		Debug.Log(getChangedUserOwnershipRecordsRetVal);
		Debug.Log(String.Format("lastModifiedTime = {0}\nownershipIds = [{1}]", getChangedUserOwnershipRecordsRetVal.lastModifiedTime, StringUtils.Join(", ", getChangedUserOwnershipRecordsRetVal.ownershipIds)));

		
		/* test get ownership record details api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetUserOwnershipRecordDetailsReturnValue> getUserOwnershipRecordDetailssApiCall = readerServerApiCallManager.GetUserOwnershipRecordDetails(getChangedUserOwnershipRecordsRetVal.ownershipIds);
		yield return getUserOwnershipRecordDetailssApiCall.LaunchAsCoroutine();
		ReaderServerApiGetUserOwnershipRecordDetailsReturnValue getUserPurchaseDetailsRetVal = getUserOwnershipRecordDetailssApiCall.GetReturnValue();

		Debug.Log(JsonMapper.ToJson(getUserPurchaseDetailsRetVal));

		
		/* test get changed ownership records api call */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetChangedUserOwnershipRecordsReturnValue> getChangedUserOwnershipRecordsApiCall2 = readerServerApiCallManager.GetChangedUserOwnershipRecords(getChangedUserOwnershipRecordsRetVal.lastModifiedTime);
		yield return getChangedUserOwnershipRecordsApiCall2.LaunchAsCoroutine();
		ReaderServerApiGetChangedUserOwnershipRecordsReturnValue getChangedUserOwnershipRecordsRetVal2 = getChangedUserOwnershipRecordsApiCall2.GetReturnValue();

		Debug.Log(getChangedUserOwnershipRecordsRetVal2);
		Debug.Log(String.Format("lastModifiedTime = {0}\nownershipIds = [{1}]", getChangedUserOwnershipRecordsRetVal2.lastModifiedTime, StringUtils.Join(", ", getChangedUserOwnershipRecordsRetVal2.ownershipIds)));

		Debug.Log("Done running TestGetUserOwnershipRecordsReaderServerApiCalls.");
	}

	/// <summary>
	/// Runs a single query after the usual account prelude. GetUserCreditBalance takes no
	/// arguments, so it depends only on the SessionId set on the manager just before it.
	/// </summary>
	public static IEnumerator TestGetUserCreditBalanceReaderServerApiCalls(CoroutineManager coroutineManager) {	
		Debug.Log("Running TestGetUserCreditBalanceReaderServerApiCalls...");

		ServicePointManager.CertificatePolicy = new CustomCertificatePolicy();
		ReaderServerApiCallManager readerServerApiCallManager = new ReaderServerApiCallManager(coroutineManager, ServerUrl, ApiVersion);

		/* create anond account and set session id */
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue> createAnonAccountApiCall = readerServerApiCallManager.CreateAndAuthenticateAnonymousAccount();
		yield return createAnonAccountApiCall.LaunchAsCoroutine();
		ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue createAnonAccountRetVal = createAnonAccountApiCall.GetReturnValue();
		
		Debug.Log(createAnonAccountRetVal);
		Debug.Log(String.Format("userUuid = {0}\nsessionId = {1}", createAnonAccountRetVal.userUuid, createAnonAccountRetVal.sessionId));
		
		readerServerApiCallManager.SessionId = createAnonAccountRetVal.sessionId;
		
		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetUserCreditBalanceReturnValue> apiCall = readerServerApiCallManager.GetUserCreditBalance();
		yield return apiCall.LaunchAsCoroutine();
		ReaderServerApiGetUserCreditBalanceReturnValue retVal = apiCall.GetReturnValue();
		
		Debug.Log(retVal);
		// The trailing \n adds an empty line after the balance in the log output. The value itself
		// is formatted with String.Format's default conversion.
		Debug.Log(String.Format("creditBalance = {0}\n", retVal.creditBalance));
		
		Debug.Log("Done running TestGetUserCreditBalanceReaderServerApiCalls.");
	}
}
