/*
 * Runs one purchasing workflow per instance as nested Unity coroutines. A static factory fixes the
 * operation type and its dependencies, and the private constructor starts
 * PurchaseOperationMainEnumerator at once. That enumerator runs the type's own enumerator and maps
 * its failures onto purchase exception types that carry the current product and purchase. Those
 * two fields are shared state read by messages, the purchase-state poll and cancellation text, and
 * several paths reassign them per item. Server calls that change purchases run while the shared
 * server modification mutex is held, and cancellation is a flag honored only at explicit
 * checkpoints.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;

/// <summary>
/// Callers create an instance through one of the Create... methods and yield on UnityCoroutine
/// until it ends. They then call CheckForException to learn whether it failed. CancelPurchase may
/// be called at any point in between.
/// </summary>
public class PurchaseOperation
{
    /// <summary>
    /// Each value pairs with exactly one Create... factory and one ...MainEnumerator. A new value
    /// needs a case in PurchaseOperationMainEnumerator and in GetPurchaseExceptionOperationType, or
    /// both throw for it.
    /// </summary>
    private enum OperationType
    {
        PERFORM_STARTUP_OPERATIONS,
        INITIATE_PURCHASE,
        CANCEL_PENDING_ACTIVE_PURCHASE,
        PERFORM_GOOGLE_PLAY_STORE_PURCHASE,
        CANCEL_GOOGLE_PLAY_STORE_SUBSCRIPTION,
        WATCH_VERIFYING_PURCHASE,
        UPDATE_AND_CHECK_SUBSCRIPTION_EXPIRATIONS
    };

    public delegate AppState GetAppStateDelegate ();

    /// <summary>
    /// Fixed to en-US so that the "C" format in GetProductPriceString gives a dollar amount
    /// whatever the device culture. For example, a price of 4.99 becomes "$4.99".
    /// </summary>
    private IFormatProvider usdCurrencyFormatProvider = new System.Globalization.CultureInfo ("en-US");

    private CoroutineManager coroutineManager;

    private ReaderData readerData;
    private ReaderUserManager readerUserManager;
    private ReaderDownloadManager downloadManager;

    private PurchasingPopupFactories popupFactories;

    private IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager;

    private ReaderUiExceptionHandler readerUiExceptionHandler;

    private PurchaseManager purchaseManager;
    /// <summary>
    /// Every server API call in this class except the GetUserPurchaseDetails poll is made inside a
    /// using block on an acquirer from this mutex. That block first waits for acquisition, and the
    /// acquirer is disposed as soon as the call returns or throws. Data syncs and user-session
    /// validation run outside it.
    /// </summary>
    private PurchaseManager.IServerModificationMutex serverModificationMutex;

    /// <summary>
    /// The product and purchase the operation is acting on. Factories set at most one of them, and
    /// the other is filled in during the run, either by lookup or after a purchase is initiated.
    /// The startup and expiration paths swap them per item. CheckForCancellation, every
    /// PurchaseException built here and WaitForPurchaseToEnterStates all read them, so they must
    /// point at the current item before those are called.
    /// </summary>
    private RDProduct product;
    private RDPurchase purchase;

    private OperationType operationType;
    private GetAppStateDelegate getAppState;
	/// <summary>
	/// Only the subscription-expiration factory can set this. When true, reader data is synced
	/// before expirations are marked and again after each expiration popup.
	/// </summary>
	private bool doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck;

    /// <summary>
    /// Handle to the coroutine started in the constructor. UnityCoroutine and CheckForException
    /// both delegate to it.
    /// </summary>
    private ImprovedCoroutine internalCoroutine;

    /// <summary>
    /// Set by CancelPurchase and never cleared. It is read only in CheckForCancellation, so a
    /// request takes effect at the next checkpoint. A server call or popup already being awaited
    /// runs to completion first.
    /// </summary>
    private bool cancel = false;

    /// <summary>
    /// Private, so instances come only from the factories, which pass null for whatever their
    /// operation type does not use. All fields are assigned before the coroutine is started on the
    /// last line, because starting it may already run the enumerator's first steps, which read
    /// them.
    /// </summary>
    private PurchaseOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
        RDProduct product,
        RDPurchase purchase,
        OperationType operationType,
        GetAppStateDelegate getAppState,
		bool doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck)
    {
        this.coroutineManager = coroutineManager;

        this.readerData = readerData;
        this.readerUserManager = readerUserManager;
        this.downloadManager = downloadManager;

        this.popupFactories = popupFactories;

        this.googlePlayStoreInAppPurchaseManager = googlePlayStoreInAppPurchaseManager;

        this.readerUiExceptionHandler = readerUiExceptionHandler;

        this.purchaseManager = purchaseManager;
        this.serverModificationMutex = serverModificationMutex;

        this.product = product;
        this.purchase = purchase;

        this.operationType = operationType;
        this.getAppState = getAppState;
		this.doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck = doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck;

        internalCoroutine = coroutineManager.StartImprovedCoroutine (PurchaseOperationMainEnumerator());
    }

    /// <summary>
    /// Yield on this to wait for the operation to end. Ending says nothing about success, so call
    /// CheckForException afterwards.
    /// </summary>
    public Coroutine UnityCoroutine
    {
        get
        {
            return internalCoroutine.UnityCoroutine;
        }
    }

    /// <summary>
    /// Startup work has no single product or purchase, so both start null and are set per item
    /// while Google Play Store purchases are processed. The store manager is required because
    /// pending purchases are matched against store purchase details.
    /// </summary>
    public static PurchaseOperation CreatePerformStartupOperationsOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex)
    {
        return new PurchaseOperation (
            coroutineManager,
            readerData,
            readerUserManager,
            downloadManager,
            popupFactories,
            googlePlayStoreInAppPurchaseManager,
            readerUiExceptionHandler,
            purchaseManager,
            serverModificationMutex,
            null,
            null,
            OperationType.PERFORM_STARTUP_OPERATIONS,
            null,
			false);
    }

    /// <summary>
    /// No store manager is passed. This path handles only free and Amazon FPS products, and a
    /// product that is neither makes the operation fail.
    /// </summary>
    public static PurchaseOperation CreateInitiatePurchaseOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
        RDProduct product,
        GetAppStateDelegate getAppState)
    {
        return new PurchaseOperation (
            coroutineManager,
            readerData,
            readerUserManager,
            downloadManager,
            popupFactories,
            null,
            readerUiExceptionHandler,
            purchaseManager,
            serverModificationMutex,
            product,
            null, 
            OperationType.INITIATE_PURCHASE,
            getAppState,
			false);
    }

    /// <summary>
    /// The product must currently have an active purchase. The purchase itself is looked up from
    /// product.activePurchaseId when the operation runs.
    /// </summary>
    public static PurchaseOperation CreateCancelPendingActivePurchaseOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
        RDProduct product)
    {
        return new PurchaseOperation (
            coroutineManager,
            readerData,
            readerUserManager,
            downloadManager,
            popupFactories,
            null,
            readerUiExceptionHandler,
            purchaseManager,
            serverModificationMutex,
            product,
            null, 
            OperationType.CANCEL_PENDING_ACTIVE_PURCHASE,
            null,
			false);
    }

    /// <summary>
    /// The product must carry both appleAppStoreProductCode and googlePlayStoreProductCode. The
    /// purchase is created on the server and looked up during the run.
    /// </summary>
    public static PurchaseOperation CreatePerformGooglePlayStorePurchaseOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
        RDProduct product)
    {
        return new PurchaseOperation (
            coroutineManager,
            readerData,
            readerUserManager,
            downloadManager,
            popupFactories,
            googlePlayStoreInAppPurchaseManager,
            readerUiExceptionHandler,
            purchaseManager,
            serverModificationMutex,
            product,
            null, 
            OperationType.PERFORM_GOOGLE_PLAY_STORE_PURCHASE,
            null,
			false);
    }

    /// <summary>
    /// After the user confirms in a yes/no popup, cancellation is requested from the reader server
    /// by product ID.
    /// </summary>
    public static PurchaseOperation CreateCancelGooglePlayStoreSubscriptionOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
        RDProduct product)
    {
        return new PurchaseOperation (
            coroutineManager,
            readerData,
            readerUserManager,
            downloadManager,
            popupFactories,
            googlePlayStoreInAppPurchaseManager,
            readerUiExceptionHandler,
            purchaseManager,
            serverModificationMutex,
            product,
            null, 
            OperationType.CANCEL_GOOGLE_PLAY_STORE_SUBSCRIPTION,
            null,
			false);
    }

    /// <summary>
    /// Takes only the purchase. Its product is looked up from purchase.productId once the operation
    /// starts.
    /// </summary>
    public static PurchaseOperation CreateWatchVerifyingPurchaseOperation (
        CoroutineManager coroutineManager,
        ReaderData readerData,
        ReaderUserManager readerUserManager,
        ReaderDownloadManager downloadManager,
        PurchasingPopupFactories popupFactories,
        ReaderUiExceptionHandler readerUiExceptionHandler,
        PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
        RDPurchase purchase)
    {
        return new PurchaseOperation (
            coroutineManager,
            readerData,
            readerUserManager,
            downloadManager,
            popupFactories,
            null,
            readerUiExceptionHandler,
            purchaseManager,
            serverModificationMutex,
            null,
            purchase, 
            OperationType.WATCH_VERIFYING_PURCHASE,
            null,
			false);
    }

	/// <summary>
	/// Works over all book-list subscription ownerships in reader data, so no product or purchase
	/// is given. The flag controls the extra syncs.
	/// </summary>
	public static PurchaseOperation CreateUpdateAndCheckSubscriptionExpirationsOperation (
		CoroutineManager coroutineManager,
		ReaderData readerData,
		ReaderUserManager readerUserManager,
		ReaderDownloadManager downloadManager,
		PurchasingPopupFactories popupFactories,
		ReaderUiExceptionHandler readerUiExceptionHandler,
		PurchaseManager purchaseManager,
        PurchaseManager.IServerModificationMutex serverModificationMutex,
		GetAppStateDelegate getAppState,
		bool doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck)
	{
		return new PurchaseOperation (
			coroutineManager,
			readerData,
			readerUserManager,
			downloadManager,
			popupFactories,
			null,
			readerUiExceptionHandler,
			purchaseManager,
            serverModificationMutex,
			null,
			null, 
			OperationType.UPDATE_AND_CHECK_SUBSCRIPTION_EXPIRATIONS,
			getAppState,
			doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck);
	}

    /// <summary>
    /// Surfaces, through internalCoroutine, any exception the finished operation ended with; by
    /// then it has been mapped by PurchaseOperationMainEnumerator.
    /// </summary>
    public void CheckForException ()
    {
        internalCoroutine.CheckForException ();
    }

    /// <summary>
    /// Only raises the flag. The running coroutine notices it at its next CheckForCancellation and
    /// ends with OperationCanceledException.
    /// </summary>
    public void CancelPurchase ()
    {
        cancel = true;
    }

    /// <summary>
    /// Labels exceptions by the kind of operation: the two cancel operation types map to CANCELING
    /// and the other five to PROCESSING.
    /// </summary>
    PurchaseExceptionOperationType GetPurchaseExceptionOperationType ()
    {
        switch (operationType) {
        case OperationType.PERFORM_STARTUP_OPERATIONS:
        case OperationType.INITIATE_PURCHASE:
        case OperationType.PERFORM_GOOGLE_PLAY_STORE_PURCHASE:
        case OperationType.WATCH_VERIFYING_PURCHASE:
        case OperationType.UPDATE_AND_CHECK_SUBSCRIPTION_EXPIRATIONS:
            return PurchaseExceptionOperationType.PROCESSING;

        case OperationType.CANCEL_PENDING_ACTIVE_PURCHASE:
        case OperationType.CANCEL_GOOGLE_PLAY_STORE_SUBSCRIPTION:
            return PurchaseExceptionOperationType.CANCELING;

        default:
            throw new InvalidOperationException (String.Format (
                "PurchaseOperation set to unknown operation type {0}", operationType));
        }
    }

    /// <summary>
    /// Throws OperationCanceledException when cancel is set, naming the checkpoint in the message.
    /// With no product, String.Format prints the null ID and name as empty text. For example, a
    /// startup cancel before any item gives product ID = , product name = "".
    /// </summary>
    void CheckForCancellation (string when)
    {
        if (cancel) {
            throw new OperationCanceledException (String.Format (
                "Purchase operation canceled {0} (product ID = {1}, product name = \"{2}\", operation type = {3})",
                when,
                product != null ? product.productId : null,
                product != null ? product.name : null,
                System.Enum.GetName (typeof (OperationType), operationType)));
        }
    }

    /// <summary>
    /// Top-level body for every operation type. It dispatches on operationType, waits for the
    /// chosen sub-coroutine, then maps that coroutine's failure onto purchase exception types.
    /// </summary>
    IEnumerator PurchaseOperationMainEnumerator ()
    {
        ImprovedCoroutine operationTypeCoroutine = null;
        // Wrapping the chosen enumerator in an ImprovedCoroutine keeps its failure inside that
        // object, to be read after it ends, instead of aborting this enumerator mid-wait.
        switch (operationType) {
        case OperationType.PERFORM_STARTUP_OPERATIONS:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, PerformStartupOperationsOperationMainEnumerator ());
            break;

        case OperationType.INITIATE_PURCHASE:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, InitiatePurchaseOperationMainEnumerator ());
            break;

        case OperationType.CANCEL_PENDING_ACTIVE_PURCHASE:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, CancelPendingActivePurchaseOperationMainEnumerator ());
            break;

        case OperationType.PERFORM_GOOGLE_PLAY_STORE_PURCHASE:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, PerformGooglePlayStorePurchaseOperationMainEnumerator ());
            break;

        case OperationType.CANCEL_GOOGLE_PLAY_STORE_SUBSCRIPTION:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, CancelGooglePlayStoreSubOperationMainEnumerator ());
            break;

        case OperationType.WATCH_VERIFYING_PURCHASE:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, WatchVerifyingPurchaseOperationMainEnumerator ());
            break;

        case OperationType.UPDATE_AND_CHECK_SUBSCRIPTION_EXPIRATIONS:
            operationTypeCoroutine = new ImprovedCoroutine (coroutineManager, UpdateAndCheckSubscriptionExpirationsOperationMainEnumerator ());
            break;

        default:
            throw new ArgumentException (String.Format ("Invalid purchase operation type (type = {0})", operationType));
        };
        
        // C# forbids yield return inside a try block that has a catch clause. So the wait happens
        // here, and only CheckForException sits in the try below.
        yield return operationTypeCoroutine.UnityCoroutine;

        try {
            operationTypeCoroutine.CheckForException ();
        } catch (OperationCanceledException oce) {
            throw oce;
        } catch (PurchaseException pe) {
            throw pe;
        } catch (ReaderServerApiServerConnectionException rsace) {
            // Connection failures get their own type, separate from server-reported errors. Every
            // wrapper built below keeps the original exception as its inner exception.
            throw new PurchaseReaderServerConnectionException (
                String.Format ("Reader server connection error while performing purchase operation: {0}", rsace.Message),
                product, purchase, GetPurchaseExceptionOperationType (), rsace);
        } catch (LowLevelReaderServerApiException llrsae) {
            throw new PurchaseException (
                String.Format ("Low-level reader-server error while performing purchase operation: {0}", llrsae.Message),
                product, purchase, GetPurchaseExceptionOperationType (), llrsae);
        } catch (ReaderServerApiErrorException rseae) {
            // Server-reported errors are split by code. The API version code, the maintenance
            // code, three session codes, three account codes and purchase-in-progress each get a
            // dedicated type, and any other code becomes a plain PurchaseException. For example,
            // SESSION_STALE yields PurchaseBadUserSessionException.
            switch (rseae.ErrorCode) {
            case EnumTypes.ServerAPIError.SERVER_API_VERSION_NO_LONGER_SUPPORTED:
                throw new PurchaseServerApiVersionNoLongerSupportedException (
                    String.Format ("\"Server API version no longer supported\" error while performing purchase operation: {0}", rseae.Message),
                    product, purchase, GetPurchaseExceptionOperationType (), rseae);

            case EnumTypes.ServerAPIError.SERVER_DOWN_FOR_MAINTENANCE:
                throw new PurchaseServerDownForMaintenanceException (
                    String.Format ("\"Server down for maintenance\" error while performing purchase operation: {0}", rseae.Message),
                    product, purchase, GetPurchaseExceptionOperationType (), rseae);

            case EnumTypes.ServerAPIError.SESSION_EXPIRED:
            case EnumTypes.ServerAPIError.SESSION_STALE:
            case EnumTypes.ServerAPIError.INVALID_SESSION:
                throw new PurchaseBadUserSessionException (
                    String.Format ("Bad-user-session error while performing purchase operation: {0}", rseae.Message),
                    product, purchase, GetPurchaseExceptionOperationType (), rseae);

            case EnumTypes.ServerAPIError.UNKNOWN_USER_ACCOUNT:
            case EnumTypes.ServerAPIError.BLOCKED_USER_ACCOUNT:
            case EnumTypes.ServerAPIError.CLOSED_USER_ACCOUNT:
                throw new PurchaseBadUserAccountException (
                    String.Format ("Bad-user-account error while performing purchase operation: {0}", rseae.Message),
                    product, purchase, GetPurchaseExceptionOperationType (), rseae);

            case EnumTypes.ServerAPIError.PURCHASE_IN_PROGRESS:
                throw new PurchasePurchaseInProgressException (
                    String.Format ("Purchase-in-progress error while performing purchase operation: {0}", rseae.Message),
                    product, purchase, GetPurchaseExceptionOperationType (), rseae);

            default:
                throw new PurchaseException (
                    String.Format ("Reader server API error while performing purchase operation: {0}", rseae.Message),
                    product, purchase, GetPurchaseExceptionOperationType (), rseae);
            };
        } catch (ApplicationException ae) {
            throw new PurchaseException (
                String.Format ("Exception of unexcepted type throw from purchase operation: {0}", ae.Message),
                product, purchase, GetPurchaseExceptionOperationType (), ae);
        }
    }

    /// <summary>
    /// Store work only happens when the distribution channel is the Google Play Store. On any other
    /// channel the operation just checks cancellation and logs. Reader data is synced once at the
    /// end, and only if the store work reports a change.
    /// </summary>
    IEnumerator PerformStartupOperationsOperationMainEnumerator ()
    {
        Log.D ("Performing purchasing startup operations...");

        bool readerDataSyncNeeded = false;

        CheckForCancellation ("immediately on startup");

        string appDistributionChannel = DistributionChannelUtils.GetAppDistributionChannel ();

        // The channel is compared as a string. Any other value skips store processing, so
        // readerDataSyncNeeded stays false and no sync runs.
        if (appDistributionChannel == "GOOGLE_PLAY_STORE") {
            ImprovedCoroutineWithReturn<bool> googlePlayStoreStartupOpsCoroutine = 
				PerformGooglePlayStoreStartupOperations ();
            yield return googlePlayStoreStartupOpsCoroutine.UnityCoroutine;
            bool readerDataSyncNeededDueToGooglePlayStoreStartupOps = googlePlayStoreStartupOpsCoroutine.GetReturnValue ();

            CheckForCancellation ("after performing Google Play Store startup operations");

            if (readerDataSyncNeededDueToGooglePlayStoreStartupOps) {
                readerDataSyncNeeded = true;
            }
        }

        // One sync covers every purchase changed during startup, rather than syncing after each
        // one.
        if (readerDataSyncNeeded) {
            ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
            yield return syncAndUpdateDataCoroutine.UnityCoroutine;
            syncAndUpdateDataCoroutine.CheckForException ();

            CheckForCancellation ("after synchronizing and updating reader data during startup operations");
        }

        Log.D ("Done performing purchasing startup operations.");
    }


    /// <summary>
    /// Each X/XEnumerator pair in this class has the same shape: X wraps XEnumerator in a coroutine
    /// object, so the caller can yield on it and then read its result or failure. Here the result
    /// says whether reader data needs syncing.
    /// </summary>
    ImprovedCoroutineWithReturn<bool> PerformGooglePlayStoreStartupOperations ()
    {
        return new ImprovedCoroutineWithReturn<bool> (coroutineManager, PerformGooglePlayStoreStartupOperationsEnumerator ());
    }

    /// <summary>
    /// Splits the user's store purchases by local state and processes the PENDING ones first, then
    /// the VERIFICATION_TIMED_OUT ones. It yields true if either step asks for a sync.
    /// </summary>
    IEnumerator PerformGooglePlayStoreStartupOperationsEnumerator ()
    {
        Log.D ("Performing Google Play Store purchasing startup operations...");

        bool readerDataSyncNeeded = false;

        List<RDPurchase> pendingPurchases = new List<RDPurchase> ();
        List<RDPurchase> verificationTimedOutPurchases = new List<RDPurchase> ();

        // Only purchases of type GOOGLE_PLAY_STORE count, and only in the PENDING and
        // VERIFICATION_TIMED_OUT states. All others are ignored here.
        foreach (RDPurchase curPurchase in readerData.purchaseCollection.Values) {
            if (curPurchase.type != EnumTypes.PurchaseType.GOOGLE_PLAY_STORE) {
                continue;
            }

            if (curPurchase.state == EnumTypes.PurchaseState.PENDING) {
                pendingPurchases.Add (curPurchase);
            } else if (curPurchase.state == EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT) {
                verificationTimedOutPurchases.Add (curPurchase);
            }
        }

        Log.D ("Found {0} \"PENDING\" purchase(s) and {1} \"VERIFICATION_TIMED_OUT\" purchase(s) while performing Google Play Store purchasing startup operations.",
            pendingPurchases.Count, verificationTimedOutPurchases.Count);

        // Both lists were built from local data before any processing. A pending purchase that
        // ends up timed out during this step is therefore not retried in the second step.
        ImprovedCoroutineWithReturn<bool> processPendingPurchasesCoroutine = ProcessPendingGooglePlayStorePurchsForStartupOps (pendingPurchases);
        yield return processPendingPurchasesCoroutine.UnityCoroutine;
        bool readerDataSyncNeededDueToProcessingPendingPurchases = processPendingPurchasesCoroutine.GetReturnValue ();

        CheckForCancellation ("after processing pending Google Play Store purchases during startup operations");

        if (readerDataSyncNeededDueToProcessingPendingPurchases) {
            readerDataSyncNeeded = true;
        }

        ImprovedCoroutineWithReturn<bool> processVerificationTimedOutPurchasesCoroutine = ProcessVerifTimedOutGooglePlayStorePurchsForStartupOps (verificationTimedOutPurchases);
        yield return processVerificationTimedOutPurchasesCoroutine.UnityCoroutine;
        bool readerDataSyncNeededDueToProcessingVerifTimedOutPurchases = processVerificationTimedOutPurchasesCoroutine.GetReturnValue ();

        CheckForCancellation ("after processing verification-timed-out Google Play Store purchases during startup operations");

        if (readerDataSyncNeededDueToProcessingVerifTimedOutPurchases) {
            readerDataSyncNeeded = true;
        }

        Log.D ("Done performing Google Play Store purchasing startup operations.");

        // This final yielded value is the result that
        // PerformStartupOperationsOperationMainEnumerator reads with GetReturnValue.
        yield return readerDataSyncNeeded;
    }


    ImprovedCoroutineWithReturn<bool> ProcessPendingGooglePlayStorePurchsForStartupOps (
        List<RDPurchase> pendingPurchases)
    {
        return new ImprovedCoroutineWithReturn<bool> (
            coroutineManager,
            ProcessPendingGooglePlayStorePurchsForStartupOpsEnumerator (pendingPurchases));
    }

    /// <summary>
    /// Fetches the store's purchase details once, then handles each pending purchase in order
    /// against that same list. Any purchase that changes sets the sync flag. A failure on one
    /// purchase ends the loop, leaving the later ones unprocessed in this run.
    /// </summary>
    IEnumerator ProcessPendingGooglePlayStorePurchsForStartupOpsEnumerator (
        List<RDPurchase> pendingPurchases)
    {
        bool readerDataSyncNeeded = false;

        // With an empty list it yields false without querying the store at all.
        if (pendingPurchases.Count == 0) {
            yield return readerDataSyncNeeded;
            yield break;
        }

        Log.D ("Processing {0} \"PENDING\" purchase(s) during Google Play Store purchasing startup operations...",
            pendingPurchases.Count);

        // One store query serves every pending purchase in the loop below.
        IGooglePlayStoreInAppPurchaseManagerGetPurchaseDetailsOperation getGooglePlayStorePurchaseDetailsOp = 
            googlePlayStoreInAppPurchaseManager.GetPurchaseDetails (coroutineManager);
        yield return getGooglePlayStorePurchaseDetailsOp.UnityCoroutine;
        List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails> googlePlayStorePurchaseDetails = 
            getGooglePlayStorePurchaseDetailsOp.GetReturnValue ();

        List<string> purchaseDetailsStrs = new List<string> ();
        // Each detail is serialized to JSON only for the debug log. With no details, the log line
        // ends in a period instead of a list.
        foreach (GooglePlayStoreInAppPurchaseManagerPurchaseDetails curPurchaseDetails in googlePlayStorePurchaseDetails) {
            purchaseDetailsStrs.Add (JsonMapper.ToJson (curPurchaseDetails));
        }
        Log.D ("PurchaseOperation.ProcessPendingGooglePlayStorePurchsForStartupOpsEnumerator() - Found {0} sets of Google Play Store purchase details{1}",
            googlePlayStorePurchaseDetails.Count,
            googlePlayStorePurchaseDetails.Count > 0 ? ":\n  - " + StringUtils.Join ("\n  - ", purchaseDetailsStrs) : ".");

        CheckForCancellation ("after querying Google Play Store purchase details during startup operations");

        // Purchases are processed one at a time. Each call reassigns the shared product and
        // purchase fields, so two of these must never overlap.
        foreach (RDPurchase curPendingPurchase in pendingPurchases) {
            ImprovedCoroutineWithReturn<bool> processPendingPurchaseCoroutine = 
                ProcessPendingGooglePlayStorePurchWithPurchaseDetailsForStartupOps (
                    curPendingPurchase, googlePlayStorePurchaseDetails);
            yield return processPendingPurchaseCoroutine.UnityCoroutine;
            bool purchaseChanged = processPendingPurchaseCoroutine.GetReturnValue ();

            CheckForCancellation ("after processing pending Google Play Store purchase during startup operations");

            if (purchaseChanged) {
                readerDataSyncNeeded = true;
            }
        }

        Log.D ("Done processing {0} \"PENDING\" purchase(s) during Google Play Store purchasing startup operations.",
            pendingPurchases.Count);

        yield return readerDataSyncNeeded;
    }


    ImprovedCoroutineWithReturn<bool> ProcessPendingGooglePlayStorePurchWithPurchaseDetailsForStartupOps (
        RDPurchase pendingPurchase, List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails> googlePlayStorePurchaseDetails)
    {
        return new ImprovedCoroutineWithReturn<bool> (
            coroutineManager,
            ProcessPendingGooglePlayStorePurchWithPurchaseDetailsForStartupOpsEnumerator (pendingPurchase, googlePlayStorePurchaseDetails));
    }

    /// <summary>
    /// Matches one pending server purchase to a store purchase by product code. With no match, it
    /// cancels the server purchase and yields true. With a match, it checks the product type, the
    /// JSON purchase data and its developer payload, then sends the data for server verification.
    /// It then polls until verification settles and yields whether the purchase changed.
    /// </summary>
    IEnumerator ProcessPendingGooglePlayStorePurchWithPurchaseDetailsForStartupOpsEnumerator (
        RDPurchase pendingPurchase, List<GooglePlayStoreInAppPurchaseManagerPurchaseDetails> googlePlayStorePurchaseDetails)
    {
        // The shared fields are set first so that exceptions and the poll below refer to this
        // purchase. They are cleared only once the verification path completes, so the no-match
        // path and any failure leave them naming this purchase.
        purchase = pendingPurchase;

        Log.D ("Processing \"PENDING\" Google Play Store purchase {0} during Google Play Store purchasing startup operations...",
            pendingPurchase.purchaseId);

        // A purchase whose product is missing from reader data cannot be matched. It fails the
        // whole startup with a PurchaseException that has a null product.
        RDProduct productForPurchase = null;
        try {
            productForPurchase = readerData.productCollection [pendingPurchase.productId];
        } catch (KeyNotFoundException knfe) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, could not find details for corresponding product (product ID for purchase = {1})",
                    pendingPurchase.purchaseId,
                    pendingPurchase.productId),
                null, pendingPurchase, GetPurchaseExceptionOperationType (), knfe);
        }

        product = productForPurchase;

        // The first store detail with the same product code wins, and later duplicates are never
        // looked at. For example, if two details carry product code X, the earlier one is used.
        GooglePlayStoreInAppPurchaseManagerPurchaseDetails matchingGooglePlayStorePurchaseDetails = null;
        foreach (GooglePlayStoreInAppPurchaseManagerPurchaseDetails curGooglePlayStorePurchaseDetails in googlePlayStorePurchaseDetails) {
            if (curGooglePlayStorePurchaseDetails.productCode == productForPurchase.googlePlayStoreProductCode) {
                matchingGooglePlayStorePurchaseDetails = curGooglePlayStorePurchaseDetails;
                break;
            }
        }

        // With no store record for the product, the server purchase is canceled as
        // MANUALLY_CANCELLED with an explanatory reason, while the mutex is held.
        if (matchingGooglePlayStorePurchaseDetails == null) {
            using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
                ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
                yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
                waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

                CheckForCancellation ("after waiting for server modification mutex acquisition");

            	ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStorePurchaseReturnValue> cancelGooglePlayStorePurchaseApiCall = 
                    readerData.ServerApiCallManager.CancelGooglePlayStorePurchase (
                        pendingPurchase.purchaseId, 
                        EnumTypes.PurchaseError.MANUALLY_CANCELLED,
                        "Canceled during purchasing startup operations because no matching Google Play Store in-app purchase was found.");
            	yield return cancelGooglePlayStorePurchaseApiCall.LaunchAsCoroutine ();
            	cancelGooglePlayStorePurchaseApiCall.GetReturnValue ();
			}

            CheckForCancellation ("after canceling pending Google Play Store purchase during startup operations");

            // Yields true because the cancel changed the purchase on the server, so startup will
            // resync.
            yield return true;
            yield break;
        }

        // The store type must agree with the product type, mirroring the mapping used when
        // purchasing: "inapp" only with BOOK, and "subs" with CREDIT_SUBSCRIPTION or
        // BOOK_LIST_SUBSCRIPTION. Any other store type string throws as unknown. A known type
        // paired with the wrong product type throws just below.
        bool purchaseProductTypeValid = false;
        if (matchingGooglePlayStorePurchaseDetails.productType == "inapp") {
            if (productForPurchase.productType == EnumTypes.ProductType.BOOK) {
                purchaseProductTypeValid = true;
            }
        } else if (matchingGooglePlayStorePurchaseDetails.productType == "subs") {
            if (productForPurchase.productType == EnumTypes.ProductType.CREDIT_SUBSCRIPTION
                || productForPurchase.productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION) {
                purchaseProductTypeValid = true;
            }
        } else {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but Google Play Store purchase details have an unknown product type (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", product type from product = \"{4}\", product type from Google Play Store purchase details = \"{5}\", Google Play Store purchase data = \"\"\"{6}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    productForPurchase.productType,
                    matchingGooglePlayStorePurchaseDetails.productType,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());
        }

        if (!purchaseProductTypeValid) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but Google Play Store purchase details have the wrong product type (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", product type from product = \"{4}\", product type from Google Play Store purchase details = \"{5}\", Google Play Store purchase data = \"\"\"{6}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    productForPurchase.productType,
                    matchingGooglePlayStorePurchaseDetails.productType,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());
        }

        string developerPayload = null;
        JsonData purchaseDataJsonData = null;

        // The store purchase data is a JSON string. It must parse, hold an object at the top level
        // and contain a developerPayload key, or the purchase fails.
        try {
            purchaseDataJsonData = JsonMapper.ToObject (matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr);
        } catch (JsonException je) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but failed to parse Google Play Store purchase data JSON string (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", Google Play Store purchase data = \"\"\"{4}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType (),
                je);
        }
            
        if (!purchaseDataJsonData.IsObject) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but Google Play Store purchase data JSON string does not contain a JSON object at the top level (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", Google Play Store purchase data = \"\"\"{4}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());
        }

        // LitJson's JsonData implements IDictionary, so the cast lets Contains test for the key.
        if (!((IDictionary) purchaseDataJsonData).Contains ("developerPayload")) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but Google Play Store purchase data JSON does not contain developer payload data (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", Google Play Store purchase data = \"\"\"{4}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());
        }

        developerPayload = (string) purchaseDataJsonData ["developerPayload"];

        string developerPayloadUserUuid = null;
        string developerPayloadPurchaseId = null;

        // The payload must have at least two pipe-separated parts. The first is compared with the
        // current user's ID and the second with this purchase's ID; further parts are ignored. For
        // example, "u1|p9|x" gives user u1 and purchase p9, while "u1" alone throws.
        string[] developerPayloadComponents = developerPayload.Split ('|');
        if (developerPayloadComponents.Length < 2) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but developer payload from Google Play Store purchase data does not contain the expected number (at least 2) of pipe-delimited components (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", developer payload = \"{4}\", Google Play Store purchase data = \"\"\"{5}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    developerPayload,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());
        }

        developerPayloadUserUuid = developerPayloadComponents [0];
        developerPayloadPurchaseId = developerPayloadComponents [1];

        // A store purchase whose payload names a different user ID is rejected rather than
        // verified for the current user. The message shows "N/A" when the user has no email
        // address.
        if (developerPayloadUserUuid != readerData.user.userId) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but user UUID in developer payload from Google Play Store purchase data does not match user UUID of the current user (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", current user UUID = \"{4}\", user UUID from developer payload = \"{5}\", current user type = \"{6}\", current user email address = \"{7}\", Google Play Store purchase data = \"\"\"{8}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    readerData.user.userId,
                    developerPayloadUserUuid,
                    readerData.user.userType,
                    (readerData.user.userEmailAddress == null || readerData.user.userEmailAddress.Length == 0) 
                        ? "N/A"
                        : readerData.user.userEmailAddress,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());         
        }

        // A matching product code is not enough: the payload's purchase ID must also equal this
        // pending purchase's ID.
        if (developerPayloadPurchaseId != pendingPurchase.purchaseId) {
            throw new PurchaseException (
                String.Format (
                    "While processing pending Google Play Store purchase {0} during purchasing startup operations, found Google Play Store purchase details with matching Google Play Store product code, but purchase ID in developer payload from Google Play Store purchase data does not match purchase ID of pending purchase (product ID = {1}, product name = \"{2}\", Google Play Store product code = \"{3}\", purchase ID from developer payload = {4}, Google Play Store purchase data = \"\"\"{5}\"\"\")",
                    pendingPurchase.purchaseId,
                    productForPurchase.productId,
                    productForPurchase.name,
                    productForPurchase.googlePlayStoreProductCode,
                    developerPayloadPurchaseId,
                    matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr),
                productForPurchase,
                pendingPurchase,
                GetPurchaseExceptionOperationType ());         
        }

        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

			CheckForCancellation ("after waiting for server modification mutex acquisition");

			// The JSON text is sent as Base64 of its UTF-8 bytes, together with the store's
			// signature. For example, the text {} becomes bytes 7B 7D and then the string e30=.
			byte[] purHistoryPurchaseDataJsonBytes = System.Text.Encoding.UTF8.GetBytes (matchingGooglePlayStorePurchaseDetails.purchaseDataJsonStr);
			string purHistoryPurchaseDataB64Str = System.Convert.ToBase64String (purHistoryPurchaseDataJsonBytes);

			ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue> verifyGooglePlayStorePurchaseApiCall = 
				readerData.ServerApiCallManager.VerifyGooglePlayStorePurchase (
					pendingPurchase.purchaseId, purHistoryPurchaseDataB64Str, matchingGooglePlayStorePurchaseDetails.purchaseDataSignature);
			yield return verifyGooglePlayStorePurchaseApiCall.LaunchAsCoroutine ();
			verifyGooglePlayStorePurchaseApiCall.GetReturnValue ();
        }

        CheckForCancellation ("after verifying Google Play Store purchase during startup operations");

        // Polls the server until the purchase is VERIFICATION_TIMED_OUT, VOIDED or PURCHASED. Any
        // of the three ends the wait, so a timed-out verification is not an error here.
        ImprovedCoroutineWithReturn<RDPurchase> waitForPurchaseToEnterStatesCoroutine = 
            WaitForPurchaseToEnterStates (
                new EnumTypes.PurchaseState[]
                {
                EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT,
                EnumTypes.PurchaseState.VOIDED,
                EnumTypes.PurchaseState.PURCHASED
            },
                "watching verifying Google Play Store purchase during startup operations");
        yield return waitForPurchaseToEnterStatesCoroutine.UnityCoroutine;
        RDPurchase latestPurchaseDetails = waitForPurchaseToEnterStatesCoroutine.GetReturnValue ();

        CheckForCancellation ("after waiting for Google Play Store purchase to finish verifying during startup operations");

        Log.D ("Done processing \"PENDING\" Google Play Store purchase {0} during Google Play Store purchasing startup operations.",
            pendingPurchase.purchaseId);

        // A change in lastModifiedTime between the local copy and the polled details is what marks
        // reader data as stale.
        bool readerDataSyncNeeded = (pendingPurchase.lastModifiedTime != latestPurchaseDetails.lastModifiedTime);

        // Cleared so that the next item, or a later exception, does not carry this purchase's
        // details.
        purchase = null;
        product = null;

        yield return readerDataSyncNeeded;
    }


    ImprovedCoroutineWithReturn<bool> ProcessVerifTimedOutGooglePlayStorePurchsForStartupOps (
        List<RDPurchase> verificationTimedOutPurchases)
    {
        return new ImprovedCoroutineWithReturn<bool> (
            coroutineManager,
            ProcessVerifTimedOutGooglePlayStorePurchsForStartupOpsEnumerator (verificationTimedOutPurchases));
    }

    /// <summary>
    /// Asks the server to retry verification for each timed-out purchase in turn and waits for each
    /// to settle. Any non-empty list yields true whatever the outcomes, and an empty list yields
    /// false.
    /// </summary>
    IEnumerator ProcessVerifTimedOutGooglePlayStorePurchsForStartupOpsEnumerator (
        List<RDPurchase> verificationTimedOutPurchases)
    {

        if (verificationTimedOutPurchases.Count == 0) {
            yield return false;
            yield break;
        }

        Log.D ("Processing {0} \"VERIFICATION_TIMED_OUT\" purchase(s) during Google Play Store purchasing startup operations...",
            verificationTimedOutPurchases.Count);

        foreach (RDPurchase curVerifTimedOutPurch in verificationTimedOutPurchases) {
            ImprovedCoroutine processVerifyTimedOutPurchCoroutine = 
                ProcessVerifyTimedOutGooglePlayStorePurchForStartupOps (curVerifTimedOutPurch);
            yield return processVerifyTimedOutPurchCoroutine.UnityCoroutine;
            // A failure for one purchase is raised here and stops the rest of the list.
            processVerifyTimedOutPurchCoroutine.CheckForException ();

            CheckForCancellation ("after processing verification-timed-out Google Play Store purchase during startup operations");
        }

        Log.D ("Done processing {0} \"VERIFICATION_TIMED_OUT\" purchase(s) during Google Play Store purchasing startup operations.",
            verificationTimedOutPurchases.Count);

        yield return true;
    }


    ImprovedCoroutine ProcessVerifyTimedOutGooglePlayStorePurchForStartupOps (
        RDPurchase verificationTimedOutPurchase)
    {
        return new ImprovedCoroutine (
            coroutineManager,
            ProcessVerifTimedOutGooglePlayStorePurchForStartupOpsEnumerator (verificationTimedOutPurchase));
    }

    /// <summary>
    /// Unlike the pending case, no store data is read or sent. Only the retry call is made,
    /// followed by the same poll.
    /// </summary>
    IEnumerator ProcessVerifTimedOutGooglePlayStorePurchForStartupOpsEnumerator (
        RDPurchase verificationTimedOutPurchase)
    {
        purchase = verificationTimedOutPurchase;

        Log.D ("Processing \"VERIFICATION_TIMED_OUT\" Google Play Store purchase {0} during Google Play Store purchasing startup operations...",
            verificationTimedOutPurchase.purchaseId);

        try {
            // If the product is missing from reader data, the operation aborts with a
            // PurchaseException naming the purchase and its product ID.
            product = readerData.productCollection [verificationTimedOutPurchase.productId];
        } catch (KeyNotFoundException knfe) {
            throw new PurchaseException (
                String.Format (
                    "While processing verification-timed-out Google Play Store purchase {0} during purchasing startup operations, could not find details for corresponding product (product ID for purchase = {1})",
                    verificationTimedOutPurchase.purchaseId,
                    verificationTimedOutPurchase.productId),
                null, verificationTimedOutPurchase, GetPurchaseExceptionOperationType (), knfe);
        }

        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

            CheckForCancellation ("after waiting for server modification mutex acquisition");

        	ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiRetryGooglePlayStorePurchaseVerificationReturnValue> retryGooglePlayStorePurchaseVerifApiCall = 
            	readerData.ServerApiCallManager.RetryGooglePlayStorePurchaseVerification (
            		verificationTimedOutPurchase.purchaseId);
        	yield return retryGooglePlayStorePurchaseVerifApiCall.LaunchAsCoroutine ();
        	retryGooglePlayStorePurchaseVerifApiCall.GetReturnValue ();
		}

        CheckForCancellation ("after retrying Google Play Store purchase verification during startup operations");

        // The poll result is used only for logging completion. No change check is made, because
        // the caller already treats any processed list as needing a sync.
        ImprovedCoroutineWithReturn<RDPurchase> waitForPurchaseToEnterStatesCoroutine = 
            WaitForPurchaseToEnterStates (
                new EnumTypes.PurchaseState[]
                {
                EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT,
                EnumTypes.PurchaseState.VOIDED,
                EnumTypes.PurchaseState.PURCHASED
            },
                "watching retried Google Play Store purchase verification during startup operations");
        yield return waitForPurchaseToEnterStatesCoroutine.UnityCoroutine;
        RDPurchase latestPurchaseDetails = waitForPurchaseToEnterStatesCoroutine.GetReturnValue ();

        CheckForCancellation ("after waiting for Google Play Store purchase to finish verifying after verification retry during startup operations");

        Log.D ("Done processing \"VERIFICATION_TIMED_OUT\" Google Play Store purchase {0} during Google Play Store purchasing startup operations.",
            verificationTimedOutPurchase.purchaseId);

        // Cleared at the end, as in the pending case. A failure earlier leaves the fields pointing
        // at this purchase.
        purchase = null;
        product = null;
    }

    /// <summary>
    /// Initiates a free or Amazon FPS purchase while the product shows INITIATING_PURCHASE. The
    /// finally block returns the product to NO_ACTIVE_PURCHASE only if the state is still
    /// INITIATING_PURCHASE. A state changed elsewhere during the run is kept.
    /// </summary>
    IEnumerator InitiatePurchaseOperationMainEnumerator ()
    {
        CheckForCancellation ("immediately on start-up");

        product.purchaseState = ProductPurchaseState.INITIATING_PURCHASE;

        try {
            ImprovedCoroutine innerCoroutine = InitiatePurchaseOperationMainInner ();
            yield return innerCoroutine.UnityCoroutine;
            innerCoroutine.CheckForException ();
        } finally {
            if (product.purchaseState == ProductPurchaseState.INITIATING_PURCHASE) {
                product.purchaseState = ProductPurchaseState.NO_ACTIVE_PURCHASE;
            }
        }

        // Reached only on success, so a cancel requested during the last step still ends the
        // operation as canceled.
        CheckForCancellation ("after purchase fully initiated");
    }

    ImprovedCoroutine InitiatePurchaseOperationMainInner ()
    {
        return coroutineManager.StartImprovedCoroutine (InitiatePurchaseOperationMainInnerEnumerator ());
    }

    IEnumerator InitiatePurchaseOperationMainInnerEnumerator ()
    {
        ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession ();
        yield return validateUserSessionCoroutine.UnityCoroutine;
        // validateUserSession's result is negated into userChanged. A changed user raises the
        // cancel flag, so the next checkpoint throws.
        bool userChanged = !validateUserSessionCoroutine.GetReturnValue ();
        if (userChanged) {
            CancelPurchase ();

            CheckForCancellation ("after user session validation (cancellation is due to user changing during session validation)");
        }

        CheckForCancellation ("after user session validation");

        ImprovedCoroutine initPurchaseCoroutine = null;
        // A null appleAppStoreProductCode sends the product down the free path. Otherwise
        // isFpsProduct must be exactly true for the Amazon FPS path, and anything else fails.
        if (product.appleAppStoreProductCode == null) {
            initPurchaseCoroutine = InitiatePurchaseOperationDoFreePurchase ();
        } else if (product.isFpsProduct == true) {
            initPurchaseCoroutine = InitiatePurchaseOperationDoAmazonFpsPurchase ();
        } else {
            throw new PurchaseException (
                "Trying to initiate a purchase of a non-free, non-Amazon-FPS-enabled product",
                product, purchase, GetPurchaseExceptionOperationType ());
        }
        yield return initPurchaseCoroutine.UnityCoroutine;
        initPurchaseCoroutine.CheckForException ();
    }

    ImprovedCoroutine InitiatePurchaseOperationDoFreePurchase ()
    {
        return coroutineManager.StartImprovedCoroutine (InitiatePurchaseOperationDoFreePurchaseEnumerator ());
    }

    IEnumerator InitiatePurchaseOperationDoFreePurchaseEnumerator ()
    {
        ReaderServerApiInitiateFreePurchaseReturnValue initFreePurchaseRetVal = null;
        // The free purchase is created on the server while the mutex is held. The sync afterwards
        // runs outside the mutex.
        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

            CheckForCancellation ("after waiting for server modification mutex acquisition");

    		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiInitiateFreePurchaseReturnValue> initFreePurchaseApiCall = 
    			readerData.ServerApiCallManager.InitiateFreePurchase (product.productId);
			yield return initFreePurchaseApiCall.LaunchAsCoroutine ();
			initFreePurchaseRetVal = initFreePurchaseApiCall.GetReturnValue ();
		}

        CheckForCancellation ("after initiating free purchase");

        // Pulls the server's new state into reader data before cleanUpDownload runs.
        ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
        yield return syncAndUpdateDataCoroutine.UnityCoroutine;
        syncAndUpdateDataCoroutine.CheckForException ();

        CheckForCancellation ("after synchronizing and updating reader data");

        downloadManager.cleanUpDownload ();

        CheckForCancellation ("after cleaning up downloads");
    }

    ImprovedCoroutine InitiatePurchaseOperationDoAmazonFpsPurchase ()
    {
        return coroutineManager.StartImprovedCoroutine (InitiatePurchaseOperationDoAmazonFpsPurchaseEnumerator ());
    }

    /// <summary>
    /// Asks the user to confirm with the formatted price, then shows a progress popup during the
    /// server work. It initiates the purchase and syncs, checks that the new purchase is PENDING
    /// and has a return URL, and opens that URL.
    /// </summary>
    IEnumerator InitiatePurchaseOperationDoAmazonFpsPurchaseEnumerator ()
    {
        // Show confirmation popup

        IPurchaseConfirmationPopup purchaseConfirmationPopup = 
            popupFactories.PurchaseConfirmationPopupFactory.CreatePopup (
                coroutineManager,
                product.name,
                product.productId,
                GetProductPriceString ());
        yield return purchaseConfirmationPopup.UnityCoroutine;
        PurchaseConfirmationPopupConfirmationResult purchaseConfirmationResult = purchaseConfirmationPopup.GetConfirmationResult ();

        // Declining in the confirmation popup ends the operation with PurchaseCanceledException
        // before anything reaches the server.
        if (purchaseConfirmationResult == PurchaseConfirmationPopupConfirmationResult.CANCEL_PURCHASE) {
            throw new PurchaseCanceledException ("Purchase canceled by user via pre-purchase confirmation popup", product, this.purchase, GetPurchaseExceptionOperationType ());
        }

        // Create and display an indeterminate progress popup

        ImprovedCoroutineWithReturn<IIndeterminateProgressPopup> indeterminateProgressPopupCreationCoroutine = 
            popupFactories.IndeterminateProgressPopupFactory.CreatePopup (coroutineManager, "Starting Your Purchase", "Please wait");
        yield return indeterminateProgressPopupCreationCoroutine.UnityCoroutine;
        IIndeterminateProgressPopup indeterminateProgressPopup = indeterminateProgressPopupCreationCoroutine.GetReturnValue ();

        ImprovedCoroutineWithReturn<IIndeterminateProgressPopupController> indeterminateProgressPopupDisplayCoroutine = indeterminateProgressPopup.DisplayPopup ();
        yield return indeterminateProgressPopupDisplayCoroutine.UnityCoroutine;
        IIndeterminateProgressPopupController indeterminateProgressPopupController = indeterminateProgressPopupDisplayCoroutine.GetReturnValue ();

        // The controller is disposed when this block exits, whether normally or by exception, so
        // its disposal is tied to the end of the server work.
        using (indeterminateProgressPopupController) {
            // Initiate purchase on server

            ReaderServerApiInitiateAmazonFpsPurchaseReturnValue initAmazonFpsPurchaseRetVal = null;
            using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
                ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
                yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
                waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

                CheckForCancellation ("after waiting for server modification mutex acquisition");

    			ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiInitiateAmazonFpsPurchaseReturnValue> initAmazonFpsPurchaseApiCall = 
					readerData.ServerApiCallManager.InitiateAmazonFpsPurchase (product.productId, "readerapp://reader.example/useCurrentAppStore");
    			yield return initAmazonFpsPurchaseApiCall.LaunchAsCoroutine ();
    			initAmazonFpsPurchaseRetVal = initAmazonFpsPurchaseApiCall.GetReturnValue ();
            }

            CheckForCancellation ("after initiating Amazon-FPS purchase");

            ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
            yield return syncAndUpdateDataCoroutine.UnityCoroutine;
            syncAndUpdateDataCoroutine.CheckForException ();

            CheckForCancellation ("after synchronizing and updating reader data");

            // Looks up the new purchase by the ID the server returned. It must exist in reader
            // data after the sync, or the operation fails.
            RDPurchase purchase = null;
            try {
                purchase = readerData.purchaseCollection [initAmazonFpsPurchaseRetVal.purchaseId];
            } catch (KeyNotFoundException knfe) {
                throw new PurchaseException (
                    String.Format ("Failed to find purchase {0} of product {1} (name = \"{2}\") after initiating purchase and synchronizing with server",
                        initAmazonFpsPurchaseRetVal.purchaseId, product.productId, product.name),
                    product, purchase, GetPurchaseExceptionOperationType (), knfe);
            }

            // Both checks must pass before the URL is opened: the purchase must be PENDING and the
            // server must have returned a URL.
            if (purchase.state != EnumTypes.PurchaseState.PENDING) {
                throw new PurchaseException (
                    String.Format ("Purchase {0} of product {1} (name = \"{2}\") is not in the PENDING state after being initiated (actual state = {3})",
                        purchase.purchaseId, product.productId, product.name, Enum.GetName (typeof (EnumTypes.PurchaseState), purchase.state)),
                    product, purchase, GetPurchaseExceptionOperationType ());
            }

            if (initAmazonFpsPurchaseRetVal.returnUrl == null) {
                throw new PurchaseException (
                    String.Format ("Purchase {0} of product {1} (name = \"{2}\") is in the PENDING state after being initiated but no Amazon-FPS CBUI URL was returned",
                        purchase.purchaseId, product.productId, product.name, Enum.GetName (typeof (EnumTypes.PurchaseState), purchase.state)),
                    product, purchase, GetPurchaseExceptionOperationType ());
            }

            // Unity's Application.OpenURL hands the URL to the platform. The operation ends here
            // without waiting for the purchase to complete.
            Application.OpenURL (initAmazonFpsPurchaseRetVal.returnUrl);
        }
    }

    /// <summary>
    /// Builds the price text for the confirmation popup. It requires the same conditions as the
    /// Amazon FPS branch plus a price, and appends the period for the two subscription types. For
    /// example, price 4.99 with a duration of 30 gives "$4.99 per month", 45 gives "$4.99 every 45
    /// days", and a BOOK gives "$4.99".
    /// </summary>
    string GetProductPriceString ()
    {
        if (product.appleAppStoreProductCode == null
            || product.isFpsProduct != true
            || product.price == null
        ) {
            throw new PurchaseException (
                String.Format ("Trying to get a price string for a product which does not have a price set (product name = \"{0}\", product ID = \"{1}\"",
                    product.name, product.productId), 
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        string priceStr = product.price.Value.ToString ("C", usdCurrencyFormatProvider);

        if (product.productType == EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION ||
            product.productType == EnumTypes.ProductType.CREDIT_SUBSCRIPTION) {
            if (product.durationOfSubscriptionPeriod == null) {
                throw new PurchaseException (
                    String.Format ("Trying to get a price string for a subscription product which does not have a subscription-period duration set (product name = \"{0}\", product ID = \"{1}\"",
                        product.name, product.productId), 
                    product, purchase, GetPurchaseExceptionOperationType ());
            }

            string subscriptionPeriodStr;

            // The named periods are 7, 30, 90, 180 and 365. Any other value falls through to the
            // generic form that prints the raw number.
            int subscriptionPeriodMinutes = (int) product.durationOfSubscriptionPeriod;
            switch (subscriptionPeriodMinutes) {
            case 7:
                subscriptionPeriodStr = "per week";
                break;
            case 30:
                subscriptionPeriodStr = "per month";
                break;
            case 90:
                subscriptionPeriodStr = "every 3 months";
                break;
            case 180:
                subscriptionPeriodStr = "every 6 months";
                break;
            case 365:
                subscriptionPeriodStr = "per year";
                break;
            default:
                subscriptionPeriodStr = String.Format ("every {0} days", subscriptionPeriodMinutes);
                break;
            }

            priceStr += " " + subscriptionPeriodStr;
        }

        return priceStr;
    }

    /// <summary>
    /// Cancels the product's pending active purchase on the server while the product shows
    /// CANCELING_PURCHASE. On failure, the product goes back to ACTIVE_PURCHASE if it is still
    /// CANCELING_PURCHASE. On success, the state is left as it is after the sync.
    /// </summary>
    IEnumerator CancelPendingActivePurchaseOperationMainEnumerator ()
    {
        CheckForCancellation ("immediately on start-up");

        if (product.purchaseState != ProductPurchaseState.ACTIVE_PURCHASE || product.activePurchaseId == null) {
            throw new PurchaseException (
                "Trying to cancel active purchase for a product that does not have an active purchase",
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        // The active purchase ID is resolved before the state change, so a failed lookup leaves
        // the product state untouched.
        purchase = readerData.purchaseCollection [product.activePurchaseId];

        product.purchaseState = ProductPurchaseState.CANCELING_PURCHASE;

        ImprovedCoroutine cancelPurchaseInnerCoroutine = null;
        // The state is restored by catch-and-rethrow around the parts that do not yield, because
        // C# allows no yield return inside a try that has a catch. The wait itself sits between
        // the two blocks.
        try {
            cancelPurchaseInnerCoroutine = CancelPendingActivePurchaseOperationInner ();
        } catch {
            if (product.purchaseState == ProductPurchaseState.CANCELING_PURCHASE) {
                product.purchaseState = ProductPurchaseState.ACTIVE_PURCHASE;
            }
            throw;
        }
        yield return cancelPurchaseInnerCoroutine.UnityCoroutine;
        try {
            cancelPurchaseInnerCoroutine.CheckForException ();
        } catch {
            if (product.purchaseState == ProductPurchaseState.CANCELING_PURCHASE) {
                product.purchaseState = ProductPurchaseState.ACTIVE_PURCHASE;
            }
            throw;
        }

        CheckForCancellation ("after purchase fully canceled");
    }

    ImprovedCoroutine CancelPendingActivePurchaseOperationInner ()
    {
        return coroutineManager.StartImprovedCoroutine (CancelPendingActivePurchaseOperationInnerEnumerator ());
    }

    /// <summary>
    /// Only a PENDING purchase can be canceled here. The check runs against the local copy, before
    /// session validation.
    /// </summary>
    IEnumerator CancelPendingActivePurchaseOperationInnerEnumerator ()
    {
        if (purchase.state != EnumTypes.PurchaseState.PENDING) {
            throw new PurchaseException (
                "Trying to cancel active purchase that is not in the PENDING state",
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        // As in the other operations, a changed user turns into a cancellation at the next
        // checkpoint.
        ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession ();
        yield return validateUserSessionCoroutine.UnityCoroutine;
        bool userChanged = !validateUserSessionCoroutine.GetReturnValue ();
        if (userChanged) {
            CancelPurchase ();

            CheckForCancellation ("after user session validation (cancellation is due to user changing during session validation)");
        }

        CheckForCancellation ("after user session validation");

        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

            CheckForCancellation ("after waiting for server modification mutex acquisition");

        	ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCancelPendingFpsPurchaseReturnValue> cancelPendingPurchaseApiCall = 
            	readerData.ServerApiCallManager.CancelPendingFpsPurchase (purchase.purchaseId);
        	yield return cancelPendingPurchaseApiCall.LaunchAsCoroutine ();
        	cancelPendingPurchaseApiCall.GetReturnValue ();
		}

        CheckForCancellation ("after canceling pending purchase");

        // Syncs reader data after the server cancel, then makes a final cancellation check.
        ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
        yield return syncAndUpdateDataCoroutine.UnityCoroutine;
        syncAndUpdateDataCoroutine.CheckForException ();

        CheckForCancellation ("after synchronizing and updating reader data");
    }

    /// <summary>
    /// Uses the same state handling as the free/FPS initiation: INITIATING_PURCHASE during the run,
    /// reset in finally unless changed. The progress popup stays up for the whole inner coroutine,
    /// including the store purchase and the verification poll.
    /// </summary>
    IEnumerator PerformGooglePlayStorePurchaseOperationMainEnumerator ()
    {
        CheckForCancellation ("immediately on start-up");

        product.purchaseState = ProductPurchaseState.INITIATING_PURCHASE;

        try {
            // Create and display an indeterminate progress popup

            ImprovedCoroutineWithReturn<IIndeterminateProgressPopup> indeterminateProgressPopupCreationCoroutine = 
                popupFactories.IndeterminateProgressPopupFactory.CreatePopup (coroutineManager, "Please wait", String.Empty);
            yield return indeterminateProgressPopupCreationCoroutine.UnityCoroutine;
            IIndeterminateProgressPopup indeterminateProgressPopup = indeterminateProgressPopupCreationCoroutine.GetReturnValue ();

            ImprovedCoroutineWithReturn<IIndeterminateProgressPopupController> indeterminateProgressPopupDisplayCoroutine = indeterminateProgressPopup.DisplayPopup ();
            yield return indeterminateProgressPopupDisplayCoroutine.UnityCoroutine;
            IIndeterminateProgressPopupController indeterminateProgressPopupController = indeterminateProgressPopupDisplayCoroutine.GetReturnValue ();

            // The progress popup's controller is disposed when the inner coroutine ends or fails,
            // just as on the FPS path.
            using (indeterminateProgressPopupController) {
                ImprovedCoroutine innerCoroutine = PerformGooglePlayStorePurchaseOperationMainInner ();
                yield return innerCoroutine.UnityCoroutine;
                innerCoroutine.CheckForException ();
            }
        } finally {
            if (product.purchaseState == ProductPurchaseState.INITIATING_PURCHASE) {
                product.purchaseState = ProductPurchaseState.NO_ACTIVE_PURCHASE;
            }
        }

        CheckForCancellation ("after purchase fully initiated");
    }

    ImprovedCoroutine PerformGooglePlayStorePurchaseOperationMainInner ()
    {
        return coroutineManager.StartImprovedCoroutine (PerformGooglePlayStorePurchaseOperationMainInnerEnumerator ());
    }

    /// <summary>
    /// Runs in this order: session check, product checks, server initiation plus store purchase,
    /// server verification under the mutex, and a poll until settled. It then syncs if the purchase
    /// changed, and the final state must be PURCHASED.
    /// </summary>
    IEnumerator PerformGooglePlayStorePurchaseOperationMainInnerEnumerator ()
    {
        ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession ();
        yield return validateUserSessionCoroutine.UnityCoroutine;
        bool userChanged = !validateUserSessionCoroutine.GetReturnValue ();
        if (userChanged) {
            CancelPurchase ();

            CheckForCancellation ("after user session validation (cancellation is due to user changing during session validation)");
        }

        CheckForCancellation ("after user session validation");

        // The same null-appleAppStoreProductCode test that selects the free path elsewhere rejects
        // free products here.
        if (product.appleAppStoreProductCode == null) {
            throw new PurchaseException (
                "Trying to perform a Google Play Store purchase of a free product",
                product, purchase, GetPurchaseExceptionOperationType ());
        }
        
        if (product.googlePlayStoreProductCode == null) {
            throw new PurchaseException (
                "Trying to perform a Google Play Store purchase of a product without a Google Play Store product code",
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        CheckForCancellation ("after checking that product can be purchased via the Google Play Store");

        Log.D ("PurchaseOperation.PerformGooglePlayStorePurchaseOperationMainInnerEnumerator - Initiating purchase...");
        // Once this returns, the purchase field has been set by the inner enumerator, and the
        // verification call below reads it.
        ImprovedCoroutineWithReturn<PerfGooglePlayStorePurchaseOpInitPurchaseRetVal> initPurchaseCoroutine = PerfGooglePlayStorePurchaseOpInitPurchase ();
        yield return initPurchaseCoroutine.UnityCoroutine;
        PerfGooglePlayStorePurchaseOpInitPurchaseRetVal initPurchaseRetVal = initPurchaseCoroutine.GetReturnValue ();

        CheckForCancellation ("after initiating Google Play Store purchase and performing in-app purchase via Google Play Store");

        Log.D ("PurchaseOperation.PerformGooglePlayStorePurchaseOperationMainInnerEnumerator - Verifying purchase (purchase data string = \"{0}\", purchase data signature = \"{1}\")...",
            initPurchaseRetVal.purchaseDataJsonStr, initPurchaseRetVal.purchaseDataSignature);

        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

            CheckForCancellation ("after waiting for server modification mutex acquisition");

            // Sends Base64 of the UTF-8 JSON, as the startup path does, so both verification calls
            // send the data in the same form.
            byte[] purchaseDataJsonBytes = System.Text.Encoding.UTF8.GetBytes (initPurchaseRetVal.purchaseDataJsonStr);
            string purchaseDataB64Str = System.Convert.ToBase64String (purchaseDataJsonBytes);

            ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue> verifyGooglePlayStorePurchaseApiCall = 
                readerData.ServerApiCallManager.VerifyGooglePlayStorePurchase (
                    purchase.purchaseId, purchaseDataB64Str, initPurchaseRetVal.purchaseDataSignature);
            yield return verifyGooglePlayStorePurchaseApiCall.LaunchAsCoroutine ();
            verifyGooglePlayStorePurchaseApiCall.GetReturnValue ();
        }

        CheckForCancellation ("after verifying Google Play Store purchase");

        ImprovedCoroutineWithReturn<RDPurchase> waitForPurchaseToEnterStatesCoroutine = WaitForPurchaseToEnterStates (
            new EnumTypes.PurchaseState[] {
                EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT,
                EnumTypes.PurchaseState.VOIDED,
                EnumTypes.PurchaseState.PURCHASED
            },
            "watching verifying Google Play Store purchase");
        yield return waitForPurchaseToEnterStatesCoroutine.UnityCoroutine;
        RDPurchase latestPurchaseDetails = waitForPurchaseToEnterStatesCoroutine.GetReturnValue ();

        CheckForCancellation ("after waiting for Google Play Store purchase to finish verifying");

        // Only a changed lastModifiedTime triggers a sync. The state checks below then read the
        // purchase field.
        if (purchase.lastModifiedTime != latestPurchaseDetails.lastModifiedTime) {
            ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
            yield return syncAndUpdateDataCoroutine.UnityCoroutine;
            syncAndUpdateDataCoroutine.CheckForException ();

            CheckForCancellation ("after syncing/updating reader data after Google Play Store purchase finished verifying");
        }

        // VERIFICATION_TIMED_OUT and VOIDED each throw with the purchase's error code and message,
        // using "N/A" when absent. Only PURCHASED goes on to clean up downloads.
        if (purchase.state == EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT) {
            throw new PurchaseException (
                String.Format ("A retryable failure occurred while verifying a Google Play Store purchase (error code = \"{0}\", error message = \"{1}\")",
                    purchase.errorCode != null ? purchase.errorCode.ToString () : "N/A",
                    purchase.errorMessage != null ? purchase.errorMessage : "N/A"),
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        if (purchase.state == EnumTypes.PurchaseState.VOIDED) {
            throw new PurchaseException (
                String.Format ("Failed to verify Google Play Store purchase (error code = \"{0}\", error message = \"{1}\")",
                    purchase.errorCode != null ? purchase.errorCode.ToString () : "N/A",
                    purchase.errorMessage != null ? purchase.errorMessage : "N/A"),
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        // Catches any state other than the three the poll waits for.
        if (purchase.state != EnumTypes.PurchaseState.PURCHASED) {
            throw new PurchaseException (
                "Google Play Store purchase did not enter \"VERIFICATION_TIMED_OUT\", \"VOIDED\", or \"PURCHASED\" state after finishing verification",
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        // Download cleanup runs only after a PURCHASED outcome.
        downloadManager.cleanUpDownload ();

        CheckForCancellation ("after cleaning up downloads");
    }

    /// <summary>
    /// Carries the store's purchase data JSON and its signature from the store purchase to the
    /// verification call.
    /// </summary>
    private class PerfGooglePlayStorePurchaseOpInitPurchaseRetVal
    {
        public string purchaseDataJsonStr;
        public string purchaseDataSignature;

        public PerfGooglePlayStorePurchaseOpInitPurchaseRetVal (string purchaseDataJsonStr, string purchaseDataSignature)
        {
            this.purchaseDataJsonStr = purchaseDataJsonStr;
            this.purchaseDataSignature = purchaseDataSignature;
        }
    }

    ImprovedCoroutineWithReturn<PerfGooglePlayStorePurchaseOpInitPurchaseRetVal> PerfGooglePlayStorePurchaseOpInitPurchase ()
    {
        return coroutineManager.StartImprovedCoroutineWithReturn<PerfGooglePlayStorePurchaseOpInitPurchaseRetVal> (
            PerfGooglePlayStorePurchaseOpInitPurchaseEnumerator ());
    }

    /// <summary>
    /// Creates the purchase on the server, then runs the sync and the store purchase in an inner
    /// coroutine. If the inner part fails, including when the user backs out in the store dialog,
    /// the new server purchase is canceled before the failure is rethrown. The failed attempt is
    /// therefore closed on the server too.
    /// </summary>
    IEnumerator PerfGooglePlayStorePurchaseOpInitPurchaseEnumerator ()
    {
        ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue initGooglePlayStorePurchaseRetVal = null;
        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

            CheckForCancellation ("after waiting for server modification mutex acquisition");

            ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue> initGooglePlayStorePurchaseApiCall = 
                readerData.ServerApiCallManager.InitiateGooglePlayStorePurchase (product.productId);
            yield return initGooglePlayStorePurchaseApiCall.LaunchAsCoroutine ();
            initGooglePlayStorePurchaseRetVal = initGooglePlayStorePurchaseApiCall.GetReturnValue ();
        }

        CheckForCancellation ("after initiating Google Play Store purchase");

        // Failures are captured into a variable instead of propagating, because the cleanup below
        // has to yield. C# allows no yield return in a catch clause or in a try block that has
        // one.
        Exception innerCoroutineException = null;
        PerfGooglePlayStorePurchaseOpInitPurchaseRetVal innerCoroutineRetVal = null;

        ImprovedCoroutineWithReturn<PerfGooglePlayStorePurchaseOpInitPurchaseRetVal> innerCoroutine = null;
        try {
            innerCoroutine = PerfGooglePlayStorePurchaseOpInitPurchaseInner (
                initGooglePlayStorePurchaseRetVal.purchaseId,
                initGooglePlayStorePurchaseRetVal.purchaseDeveloperPayload);
        } catch (Exception e) {
            innerCoroutineException = e;
        }

        // Awaited only if creating the coroutine succeeded. GetReturnValue is the call that
        // surfaces an inner failure here.
        if (innerCoroutineException == null) {
            yield return innerCoroutine.UnityCoroutine;
            try {
                innerCoroutineRetVal = innerCoroutine.GetReturnValue ();
            } catch (Exception e) {
                innerCoroutineException = e;
            }
        }

        if (innerCoroutineException != null) {
            Log.E ("PurchaseOperation.PerfGooglePlayStorePurchaseOpInitPurchaseEnumerator - Error occurred after initiating purchase, but before verifying purchase:  {0}",
                innerCoroutineException);

            // Sets the reason sent to the server. PurchaseCanceledException maps to
            // MANUALLY_CANCELLED with a fixed message, and anything else to SK_ERROR_UNKNOWN with
            // the full exception text.
            EnumTypes.PurchaseError reasonCode = EnumTypes.PurchaseError.SK_ERROR_UNKNOWN;
            string reasonMsg = null;
            if (innerCoroutineException is PurchaseCanceledException) {
                reasonCode = EnumTypes.PurchaseError.MANUALLY_CANCELLED;
                reasonMsg = "User canceled purchase from Google Play Store confirmation dialog";
            } else {
                reasonCode = EnumTypes.PurchaseError.SK_ERROR_UNKNOWN;
                reasonMsg = 
                    "Purchase canceled because an error occurred while attempting to perform Google Play Store in-app purchase.  Error details:\n" 
                    + innerCoroutineException.ToString ();
            }

            using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
                ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
                yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
                waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

                CheckForCancellation ("after waiting for server modification mutex acquisition");

                // Angle brackets in the reason text are rewritten before sending. For example,
                // "List<int>" becomes "List[lt[int]gt]".
                string escapedReasonMsg = reasonMsg.Replace("<", "[lt[").Replace(">", "]gt]");

        		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStorePurchaseReturnValue> cancelGooglePlayStorePurchaseApiCall = 
        			readerData.ServerApiCallManager.CancelGooglePlayStorePurchase (
        				initGooglePlayStorePurchaseRetVal.purchaseId, reasonCode, escapedReasonMsg);
        		yield return cancelGooglePlayStorePurchaseApiCall.LaunchAsCoroutine ();
        		cancelGooglePlayStorePurchaseApiCall.GetReturnValue ();
			}

            // After the server cancel, the original exception continues upward. If the cancel call
            // itself fails, that failure is raised instead.
            throw innerCoroutineException;
        }

        // On success, passes the store's purchase data on as this coroutine's result.
        yield return innerCoroutineRetVal;
    }

    ImprovedCoroutineWithReturn<PerfGooglePlayStorePurchaseOpInitPurchaseRetVal> PerfGooglePlayStorePurchaseOpInitPurchaseInner (
        string purchaseId,
        string developerPayload)
    {
        return coroutineManager.StartImprovedCoroutineWithReturn<PerfGooglePlayStorePurchaseOpInitPurchaseRetVal> (
            PerfGooglePlayStorePurchaseOpInitPurchaseInnerEnumerator (
                purchaseId,
                developerPayload));
    }

    /// <summary>
    /// Syncs so the purchase just created on the server appears in reader data, and sets the
    /// purchase field from it. It then runs the store purchase with the payload the server
    /// supplied, which is what the startup path later splits and checks against the user and
    /// purchase IDs.
    /// </summary>
    IEnumerator PerfGooglePlayStorePurchaseOpInitPurchaseInnerEnumerator (
        string purchaseId,
        string developerPayload)
    {
        ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
        yield return syncAndUpdateDataCoroutine.UnityCoroutine;
        syncAndUpdateDataCoroutine.CheckForException ();

        CheckForCancellation ("after synchronizing and updating reader data");

        try {
            purchase = readerData.purchaseCollection [purchaseId];
        } catch (KeyNotFoundException knfe) {
            throw new PurchaseException (
                String.Format ("While performing Google Play Store purchase of product \"{0}\" (product name = \"{1}\"), could not find details for purchase after initiating purchase on reader server and syncing/updating reader data (purchase ID = {2})",
                    product.productId, product.name, purchaseId),
                product, purchase, GetPurchaseExceptionOperationType (), knfe);
        }

        // A purchase that is not PENDING right after initiation fails before the store is
        // involved.
        if (purchase.state != EnumTypes.PurchaseState.PENDING) {
            throw new PurchaseException (
                String.Format ("While performing Google Play Store purchase of product \"{0}\" (product name = \"{1}\"), purchase did not enter the \"PENDING\" state after initiating purchase on reader server and syncing/updating reader data (purchase ID = {2})",
                    product.productId, product.name, purchaseId),
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        // Maps the product type to the store's type string: BOOK to "inapp" and both subscription
        // types to "subs", with other types throwing. The startup check enforces the same pairs in
        // reverse.
        string productType = null;
        switch (product.productType) {
        case EnumTypes.ProductType.BOOK:
            productType = "inapp";
            break;

        case EnumTypes.ProductType.CREDIT_SUBSCRIPTION:
        case EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION:
            productType = "subs";
            break;

        default:
            throw new PurchaseException (
                String.Format ("Trying to perform a Google Play Store purchase of a product unknown type \"{0}\"",
                    product.productType),
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperation performGooglePlayStoreInAppPurchaseOperation =
            googlePlayStoreInAppPurchaseManager.PerformPurchase (
                coroutineManager, productType, product.googlePlayStoreProductCode, developerPayload);
        yield return performGooglePlayStoreInAppPurchaseOperation.UnityCoroutine;
        IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperationReturnValue performGooglePlayStoreInAppPurchaseRetVal =
            performGooglePlayStoreInAppPurchaseOperation.GetReturnValue ();

        CheckForCancellation ("after performing Google Play Store in-app purchase");

        // Backing out of the store dialog becomes PurchaseCanceledException, which the caller maps
        // to MANUALLY_CANCELLED when canceling the server purchase.
        if (performGooglePlayStoreInAppPurchaseRetVal.purchaseCanceled) {
            throw new PurchaseCanceledException (
                "Purchase manually canceled by user via Google Play Store purchase confirmation dialog",
                product, purchase, GetPurchaseExceptionOperationType ());
        }

        yield return new PerfGooglePlayStorePurchaseOpInitPurchaseRetVal (
            performGooglePlayStoreInAppPurchaseRetVal.purchaseDataJsonStr,
            performGooglePlayStoreInAppPurchaseRetVal.purchaseDataSignature);
    }

    /// <summary>
    /// Asks for yes/no confirmation. Only on yes does it show a progress popup, have the server
    /// cancel the subscription and then sync. The confirmation popup is disposed exactly once:
    /// right after the progress popup is up, or in the finally block when the flow ends earlier.
    /// </summary>
    IEnumerator CancelGooglePlayStoreSubOperationMainEnumerator ()
    {
        CheckForCancellation ("immediately on start-up");

        ImprovedCoroutineWithReturn<IYesNoConfirmationPopup> cancelSubConfirmPopupCreationCoroutine = 
            popupFactories.YesNoConfirmationPopupFactory.CreatePopup (coroutineManager, "Are you sure you want to cancel your subscription?");
        yield return cancelSubConfirmPopupCreationCoroutine.UnityCoroutine;
        IYesNoConfirmationPopup cancelSubConfirmPopup = cancelSubConfirmPopupCreationCoroutine.GetReturnValue ();

        // The try starts right after the popup exists, so every later exit, including
        // cancellation, reaches the disposal.
        try {

            CheckForCancellation ("after displaying cancel Google Play Store subscription confirmation popup");

            yield return cancelSubConfirmPopup.UnityCoroutine;
            YesNoConfirmationPopupConfirmationResult cancelSubConfirmResult = cancelSubConfirmPopup.GetConfirmationResult ();

            CheckForCancellation ("after waiting for Google Play Store subscription cancellation confirmation from user");

            if (cancelSubConfirmResult == YesNoConfirmationPopupConfirmationResult.NO) {
                // The user said no on the confirmation popup.  End the Coroutine early (the cancel-sub confirm popup will
                // be disposed of in the "finally" block).
                yield break;
            }

            ImprovedCoroutineWithReturn<IIndeterminateProgressPopup> indeterminateProgressPopupCreationCoroutine =
                popupFactories.IndeterminateProgressPopupFactory.CreatePopup (coroutineManager, "Canceling Your Subscription", "Please wait");
            yield return indeterminateProgressPopupCreationCoroutine.UnityCoroutine;
            IIndeterminateProgressPopup indeterminateProgressPopup = indeterminateProgressPopupCreationCoroutine.GetReturnValue ();

            CheckForCancellation ("after creating indeterminate progress popup for Google Play Store subscription cancellation");

            ImprovedCoroutineWithReturn<IIndeterminateProgressPopupController> indeterminateProgressPopupDisplayCoroutine = indeterminateProgressPopup.DisplayPopup ();
            yield return indeterminateProgressPopupDisplayCoroutine.UnityCoroutine;
            IIndeterminateProgressPopupController indeterminateProgressPopupController = indeterminateProgressPopupDisplayCoroutine.GetReturnValue ();

            CheckForCancellation ("after displaying indeterminate progress popup for Google Play Store subscription cancellation");

            using (indeterminateProgressPopupController) {
                // Disposed and set to null here so the finally block does not dispose it again.
                cancelSubConfirmPopup.Dispose ();
                cancelSubConfirmPopup = null;

                ImprovedCoroutine innerCoroutine = CancelGooglePlayStoreSubOperationMainInner ();
                yield return innerCoroutine.UnityCoroutine;
                innerCoroutine.CheckForException ();
            }
        } finally {
            // Runs after a NO answer, and after any failure or cancellation before the handover
            // above.
            if (cancelSubConfirmPopup != null) {
                cancelSubConfirmPopup.Dispose ();
            }
        }
    }

    ImprovedCoroutine CancelGooglePlayStoreSubOperationMainInner ()
    {
        return coroutineManager.StartImprovedCoroutine (CancelGooglePlayStoreSubOperationMainInnerEnumerator ());
    }

    /// <summary>
    /// The server call is keyed only by product ID, and reader data is synced afterwards.
    /// </summary>
    IEnumerator CancelGooglePlayStoreSubOperationMainInnerEnumerator ()
    {
        CheckForCancellation ("before actually canceling Google Play Store subscription");

        using (PurchaseManager.IServerModificationMutexAcquirer serverModificationMutexAcquirer = serverModificationMutex.GetMutexAcquirer ()) {
            ImprovedCoroutine waitForServerModificationMutexAcquisitionCoroutine = serverModificationMutexAcquirer.WaitForMutexAcquisition ();
            yield return waitForServerModificationMutexAcquisitionCoroutine.UnityCoroutine;
            waitForServerModificationMutexAcquisitionCoroutine.CheckForException ();

            CheckForCancellation ("after waiting for server modification mutex acquisition");

    		ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiCancelGooglePlayStoreSubscriptionReturnValue> cancelGooglePlayStoreSubscriptionApiCall = 
    			readerData.ServerApiCallManager.CancelGooglePlayStoreSubscription (product.productId);
    		yield return cancelGooglePlayStoreSubscriptionApiCall.LaunchAsCoroutine ();
    		cancelGooglePlayStoreSubscriptionApiCall.GetReturnValue ();
        }

        CheckForCancellation ("after canceling Google Play Store subscription");

        ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
    	yield return syncAndUpdateDataCoroutine.UnityCoroutine;
        syncAndUpdateDataCoroutine.CheckForException ();

        CheckForCancellation ("after syncing/updating reader data after canceling Google Play Store subscription");
    }

    /// <summary>
    /// Resolves the product, then watches only purchases still VERIFYING. After the poll it syncs
    /// if the purchase changed, and it always cleans up downloads, whichever of the three states
    /// was reached.
    /// </summary>
    IEnumerator WatchVerifyingPurchaseOperationMainEnumerator ()
    {
        try {
            product = readerData.productCollection [purchase.productId];
        } catch (KeyNotFoundException knfe) {
            throw new PurchaseException (
                String.Format (
                    "While watching verifying purchase {0}, could not find details for corresponding product (product ID for purcahse = {1})",
                    purchase.purchaseId,
                    purchase.productId),
                product, purchase, GetPurchaseExceptionOperationType (), knfe);
        }

        // Returns quietly, with no error, for a purchase in any state other than VERIFYING.
        if (purchase.state != EnumTypes.PurchaseState.VERIFYING) {
            yield break;
        }

        ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession ();
        yield return validateUserSessionCoroutine.UnityCoroutine;
        bool userChanged = !validateUserSessionCoroutine.GetReturnValue ();
        if (userChanged) {
            CancelPurchase ();

            CheckForCancellation ("after user session validation (cancellation is due to user changing during session validation)");
        }

        CheckForCancellation ("after user session validation");

        ImprovedCoroutineWithReturn<RDPurchase> waitForPurchaseToEnterStatesCoroutine = WaitForPurchaseToEnterStates (
            new EnumTypes.PurchaseState[] {
                EnumTypes.PurchaseState.VERIFICATION_TIMED_OUT,
                EnumTypes.PurchaseState.VOIDED,
                EnumTypes.PurchaseState.PURCHASED
            },
            "watching verifying purchase");
        yield return waitForPurchaseToEnterStatesCoroutine.UnityCoroutine;
        RDPurchase latestPurchaseDetails = waitForPurchaseToEnterStatesCoroutine.GetReturnValue ();

        CheckForCancellation ("after waiting for purchase to finish verifying");

        // Syncs only when the polled details differ from the local copy.
        if (purchase.lastModifiedTime != latestPurchaseDetails.lastModifiedTime) {
            ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
            yield return syncAndUpdateDataCoroutine.UnityCoroutine;
            syncAndUpdateDataCoroutine.CheckForException ();
        }

        downloadManager.cleanUpDownload ();
    }

	/// <summary>
	/// Optionally syncs, then marks overdue book-list subscriptions as EXPIRING. It then shows one
	/// expiration popup per expiring ownership that has a last purchase, swapping the product field
	/// for each popup and restoring it afterwards.
	/// </summary>
	IEnumerator UpdateAndCheckSubscriptionExpirationsOperationMainEnumerator ()
	{
		if (doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck) {
			ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
			yield return syncAndUpdateDataCoroutine.UnityCoroutine;
			syncAndUpdateDataCoroutine.CheckForException ();
		}

		CheckForCancellation ("after synchronizing and updating reader data");

		UpdateSubscriptionExpirations ();

        // Collected into a list before any popup, so the loop that yields and may re-sync does not
        // enumerate the live ownership collection.
        List<RDOwnership> expiringBookListSubscriptionOwnerships = new List<RDOwnership> ();
        foreach (RDOwnership ownership in readerData.ownershipCollection.Values) {
            if (ownership.ownershipType == EnumTypes.OwnershipType.BOOK_LIST_SUBSCRIPTION 
                && ownership.subscriptionExpirationState == SubscriptionExpirationState.EXPIRING) {
                // Ownerships without a last purchase are skipped, since the popup's product is
                // found through that purchase.
                if (ownership.lastPurchaseId == null) {
                    continue;
                }
                expiringBookListSubscriptionOwnerships.Add (ownership);
            }
        }

        foreach (RDOwnership ownership in expiringBookListSubscriptionOwnerships) {
            RDPurchase lastPurchase = readerData.purchaseCollection [ownership.lastPurchaseId];
            // Saves the current product so the finally block can put it back after each popup,
            // including after the break.
            RDProduct origProduct = product;
            try {
                // Inside the try, so a failing product lookup or popup still restores the saved
                // product.
                product = readerData.productCollection [lastPurchase.productId];

                ISubscriptionExpirationPopup subscriptionExpirationPopup = 
                    popupFactories.SubscriptionExpirationPopupFactory.CreatePopup (coroutineManager, product);
                yield return subscriptionExpirationPopup.UnityCoroutine;
                SubscriptionExpirationPopupExitMode exitMode = subscriptionExpirationPopup.GetExitMode ();

                CheckForCancellation ("after notifying user of expired subscription");

                // LEFT_APPLICATION stops all remaining popups. Ownerships not yet shown are left for a later
                // run.
                if (exitMode == SubscriptionExpirationPopupExitMode.LEFT_APPLICATION) {
                    // We are canceling the entire app right now, so don't show any more messages.
                    break;
                }


				// With the flag set, reader data is synced after each popup the user closes
				// without leaving the app.
				if (doSyncAndUpdateDuringSubscriptionExpirationUpdateAndCheck) {
					ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData ();
					yield return syncAndUpdateDataCoroutine.UnityCoroutine;
					syncAndUpdateDataCoroutine.CheckForException ();

					CheckForCancellation ("after synchronizing and updating reader data after notifying user of expired subscription");
				}
            } finally {
                product = origProduct;
            }
        }
	}

	/// <summary>
	/// Marks current book-list subscriptions as EXPIRING once their last expiration time plus the
	/// grace period has passed. Only NOT_EXPIRED ownerships change, so running this again leaves
	/// already-EXPIRING ones untouched.
	/// </summary>
	void UpdateSubscriptionExpirations ()
	{
		// Only book-list subscription ownerships that are still NOT_EXPIRED are examined.
		foreach (RDOwnership ownership in readerData.ownershipCollection.Values) {
			if (ownership.ownershipType == EnumTypes.OwnershipType.BOOK_LIST_SUBSCRIPTION
				&& ownership.subscriptionExpirationState == SubscriptionExpirationState.NOT_EXPIRED) {
				// A missing lastExpirationTime counts as DateTime's default, the earliest DateTime
				// value. Even after the grace period is added it is long past, so the ownership is
				// marked EXPIRING.
				DateTime expirationTime = ownership.lastExpirationTime ?? new DateTime ();
				expirationTime += ReaderData.SubscriptionGracePeriodDuration;
				if (expirationTime <= DateTime.UtcNow) {
					ownership.subscriptionExpirationState = SubscriptionExpirationState.EXPIRING;

					// The change notification is sent only when the changed ownership is the
					// current subscription ownership. Other ownerships change without one.
					if (readerData.currentSubscriptionOwnership == ownership) {
						readerData.readerDataChangedNotification.sendCurrentSubscriptionOwnershipChangedNotification (ownership);
					}
				}
			}
		}
	}

	/// <summary>
	/// Polls GetUserPurchaseDetails for the purchase field's ID every 5 seconds until its state is
	/// one of destPurchaseStates, then yields the last details fetched. There is no attempt limit:
	/// the loop ends only when a target state is reached, an exception is raised, or the operation
	/// is canceled. whileStr only feeds messages.
	/// </summary>
	ImprovedCoroutineWithReturn<RDPurchase> WaitForPurchaseToEnterStates (
		EnumTypes.PurchaseState[] destPurchaseStates,
		string whileStr)
	{
		return coroutineManager.StartImprovedCoroutineWithReturn<RDPurchase> (
			WaitForPurchaseToEnterStatesEnumerator (
				destPurchaseStates,
				whileStr));
	}

	IEnumerator WaitForPurchaseToEnterStatesEnumerator (
		EnumTypes.PurchaseState[] destPurchaseStates,
		string whileStr)
	{
		// The purchase field's ID is read once, here. Changing the field during the poll does not
		// change which ID is queried, though messages still read the field.
		List<string> purchaseIdsToQuery = new List<string> () { purchase.purchaseId };
		RDPurchase latestPurchaseDetails = null;
		while (true) {
			ReaderServerApiCallManager.TypedReaderServerApiCall<ReaderServerApiGetUserPurchaseDetailsReturnValue> getPurchaseDetailsCoroutine = 
				readerData.ServerApiCallManager.GetUserPurchaseDetails (purchaseIdsToQuery);
			yield return getPurchaseDetailsCoroutine.LaunchAsCoroutine ();
			ReaderServerApiGetUserPurchaseDetailsReturnValue getPurcahseDetailsRetVal = getPurchaseDetailsCoroutine.GetReturnValue ();

            CheckForCancellation ("after querying purchase details while " + whileStr);

			List<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail> allQueriedPurchaseDetails =
				getPurcahseDetailsRetVal.purchaseDetails;

			// Exactly one detail is expected. Zero or several both throw, with the whole response
			// serialized into the message.
			if (allQueriedPurchaseDetails.Count != 1) {
				List<string> destStateStrs = new List<string> ();
				foreach (EnumTypes.PurchaseState state in destPurchaseStates) {
					destStateStrs.Add (state.ToString ());
				}
				string destStatesStr = StringUtils.Join (", ", destStateStrs);

				throw new PurchaseException (
					String.Format (
						"While waiting for purchase {0} to enter states [{1}] while {2}, got more than one set of purchase details while querying purchase details for the purchase (product for purchase = {3}: \"{4}\", # of returned purchase details = {5}, returned purchase details = {6})",
						purchase.purchaseId,
						destStatesStr,
						whileStr,
						product.productId,
						product.name,
						allQueriedPurchaseDetails.Count,
						JsonMapper.ToJson (getPurcahseDetailsRetVal)),
					product, purchase, GetPurchaseExceptionOperationType ());
			}

			// The details go into a fresh RDPurchase, so polling leaves the local purchase object
			// unchanged. Callers compare that object's lastModifiedTime with this one to decide
			// whether to sync.
			latestPurchaseDetails = new RDPurchase ();
			latestPurchaseDetails.setFromReturnValue (allQueriedPurchaseDetails [0]);

			// The response must be for the requested purchase ID.
			if (latestPurchaseDetails.purchaseId != purchase.purchaseId) {
				List<string> destStateStrs = new List<string> ();
				foreach (EnumTypes.PurchaseState state in destPurchaseStates) {
					destStateStrs.Add (state.ToString ());
				}
				string destStatesStr = StringUtils.Join (", ", destStateStrs);

				throw new PurchaseException (
					String.Format (
						"While waiting for purchase {0} to enter states [{1}] while {2}, got purchase details for incorrect purchase while querying purchase details for the purchase (product for purchase = {3}: \"{4}\", ID in returned purchase details = {5}, returned purchase details = {6})",
						purchase.purchaseId,
						destStatesStr,
						whileStr,
						product.productId,
						product.name,
						latestPurchaseDetails.purchaseId,
						JsonMapper.ToJson (latestPurchaseDetails)),
					product, purchase, GetPurchaseExceptionOperationType ());
			}

			// Checks the state against each target in turn. For example, VERIFYING matches none of
			// VERIFICATION_TIMED_OUT, VOIDED and PURCHASED, so the loop waits and polls again.
			bool enteredDestState = false;
			foreach (EnumTypes.PurchaseState destState in destPurchaseStates) {
				if (latestPurchaseDetails.state == destState) {
					enteredDestState = true;
					break;
				}
			}

			if (enteredDestState) {
				break;
			} else {
				// The wait comes before the cancellation check, so a cancel can take up to about 5
				// seconds to take effect here.
				yield return new WaitForSeconds (5);
                CheckForCancellation ("while waiting for next polling time while " + whileStr);
			}
		}

		// The final yielded value is the details that matched, which the caller reads with
		// GetReturnValue.
		yield return latestPurchaseDetails;
	}
}
