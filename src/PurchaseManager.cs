using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class OperationCanceledException : ApplicationException
{
    public OperationCanceledException(string message) : base(message) {
    }
}


/// <summary>
/// Purchase fields are meaningful only when purchaseCanceled is false.
/// </summary>
public class IGooglePlayStoreInAppPurchaseManagerPerformPurchaseOperationReturnValue
{
    // Data that the IGooglePlayStoreInAppPurchaseManager.PerformPurchaseOperation may return.
    public bool purchaseCanceled;
    public string purchaseDataJsonStr; // May only be valid when !purchaseCanceled
    public string purchaseDataSignature; // May only be valid when !purchaseCanceled
}

public class GooglePlayStoreInAppPurchaseManagerPurchaseDetails
{
    // Details about a pending Google Play Store in-app purchase.
    public string productType;
    public string productCode;
    public string purchaseDataJsonStr;
    public string purchaseDataSignature;
}

/// <summary>
/// Base for purchase failures; carries the product, purchase and operation kind so handlers can
/// tell which operation failed.
/// </summary>
public class PurchaseException : ApplicationException
{
    public PurchaseException(string message, RDProduct product, RDPurchase purchase,
                             PurchaseExceptionOperationType operationType)
        : base(message)
    {
        Product = product;
        Purchase = purchase;
        OperationType = operationType;
    }

    public PurchaseException(string message, RDProduct product, RDPurchase purchase,
                             PurchaseExceptionOperationType operationType, Exception innerException)
        : base(message, innerException)
    {
        Product = product;
        Purchase = purchase;
        OperationType = operationType;
    }

    public RDProduct Product { get; private set; }
    public RDPurchase Purchase { get; private set; }
    public PurchaseExceptionOperationType OperationType { get; private set; }
}

public class PurchaseReaderServerConnectionException : PurchaseException
{
    public PurchaseReaderServerConnectionException(string message, RDProduct product, RDPurchase purchase,
                                                   PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchaseReaderServerConnectionException(string message, RDProduct product, RDPurchase purchase,
                                                   PurchaseExceptionOperationType operationType,
                                                   Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}

public class PurchaseServerApiVersionNoLongerSupportedException : PurchaseException
{
    public PurchaseServerApiVersionNoLongerSupportedException(string message, RDProduct product, RDPurchase purchase,
                                                              PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchaseServerApiVersionNoLongerSupportedException(string message, RDProduct product, RDPurchase purchase,
                                                              PurchaseExceptionOperationType operationType,
                                                              Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}

public class PurchaseServerDownForMaintenanceException : PurchaseException
{
    public PurchaseServerDownForMaintenanceException(string message, RDProduct product, RDPurchase purchase,
                                                     PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchaseServerDownForMaintenanceException(string message, RDProduct product, RDPurchase purchase,
                                                     PurchaseExceptionOperationType operationType,
                                                     Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}

public class PurchaseBadUserSessionException : PurchaseException
{
    public PurchaseBadUserSessionException(string message, RDProduct product, RDPurchase purchase,
                                           PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchaseBadUserSessionException(string message, RDProduct product, RDPurchase purchase,
                                           PurchaseExceptionOperationType operationType, Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}

public class PurchaseBadUserAccountException : PurchaseException
{
    public PurchaseBadUserAccountException(string message, RDProduct product, RDPurchase purchase,
                                           PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchaseBadUserAccountException(string message, RDProduct product, RDPurchase purchase,
                                           PurchaseExceptionOperationType operationType, Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}

public class PurchasePurchaseInProgressException : PurchaseException
{
    public PurchasePurchaseInProgressException(string message, RDProduct product, RDPurchase purchase,
                                               PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchasePurchaseInProgressException(string message, RDProduct product, RDPurchase purchase,
                                               PurchaseExceptionOperationType operationType, Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}

public class PurchaseCanceledException : PurchaseException
{
    public PurchaseCanceledException(string message, RDProduct product, RDPurchase purchase,
                                     PurchaseExceptionOperationType operationType)
        : base(message, product, purchase, operationType)
    {
    }

    public PurchaseCanceledException(string message, RDProduct product, RDPurchase purchase,
                                     PurchaseExceptionOperationType operationType, Exception innerException)
        : base(message, product, purchase, operationType, innerException)
    {
    }
}


/// <summary>
/// Creates purchase operations, tracks them until they finish, and serialises server changes
/// through a single mutex with a minimum spacing between them.
/// </summary>
public class PurchaseManager
{
    // NB: If the Reader Server has problems processing an operation if it's only a short time after the previous
    // operation, this constant may need to be tweaked.
    private const double InterServerModificationWaitTimeSecs = 2.0;


    private CoroutineManager coroutineManager;
    private ReaderData readerData;
    private ReaderUserManager readerUserManager;
    private ReaderDownloadManager downloadManager;
    private PurchasingPopupFactories popupFactories;
    private IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager;
    private ReaderUiExceptionHandler readerUiExceptionHandler;

    /// <summary>
    /// Written only by ServerModificationMutexAcquirer; true while some acquirer holds the mutex.
    /// </summary>
    private bool serverModificationLocked = false;
    private ServerModificationMutex serverModificationMutex;

    // Tracks the purchase operations that are currently in-progress.
    private Dictionary<int, PurchaseOperation> activePurchaseOperations = new Dictionary<int, PurchaseOperation>();

    // Tracks the watchVerifyingPurchase operations that are currently in-progress.
    private Dictionary<string, PurchaseOperation> activeWatchVerifyingPurchaseOperations =
        new Dictionary<string, PurchaseOperation>();

    // Tracks the time at which the most recent server modification operation was started.
    // A wait period must elapse between each server-modification operation.
    private DateTime lastServerModificationTime = new DateTime();

    /// <summary>
    /// Kept at 0 or 1 by the check in StartRecurringSubscriptionExpirationUpdateAndCheck and by
    /// Dispose on the handle.
    /// </summary>
    private int recurringSubscriptionExpirationUpdateAndCheckStartCount = 0;


    public PurchaseManager(CoroutineManager coroutineManager, ReaderData readerData,
                           ReaderUserManager readerUserManager, ReaderDownloadManager downloadManager,
                           ReaderUiExceptionHandler readerUiExceptionHandler) {
        this.coroutineManager = coroutineManager;
        this.readerData = readerData;
        this.readerUserManager = readerUserManager;
        this.downloadManager = downloadManager;
        this.readerUiExceptionHandler = readerUiExceptionHandler;

        serverModificationMutex = new ServerModificationMutex(this);
    }

    /// <summary>
    /// Must run before any operation is created, or null factories and store managers are passed to
    /// PurchaseOperation.
    /// </summary>
    public void Initialize(PurchasingPopupFactories popupFactories,
                           IGooglePlayStoreInAppPurchaseManager googlePlayStoreInAppPurchaseManager) {
        this.popupFactories = popupFactories;
        this.googlePlayStoreInAppPurchaseManager = googlePlayStoreInAppPurchaseManager;
    }

    public ImprovedCoroutine PerformStartupOperations() {
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreatePerformStartupOperationsOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                googlePlayStoreInAppPurchaseManager, readerUiExceptionHandler, this, serverModificationMutex);
        return AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);
    }

    public ImprovedCoroutine InitiatePurchase(RDProduct product, PurchaseOperation.GetAppStateDelegate getAppState) {
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreateInitiatePurchaseOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                readerUiExceptionHandler, this, serverModificationMutex, product, getAppState);

        return AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);
    }

    public ImprovedCoroutine CancelPendingActivePurchase(RDProduct product) {
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreateCancelPendingActivePurchaseOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                readerUiExceptionHandler, this, serverModificationMutex, product);

        return AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);
    }

    public ImprovedCoroutine PerformGooglePlayStorePurchase(RDProduct product) {
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreatePerformGooglePlayStorePurchaseOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                googlePlayStoreInAppPurchaseManager, readerUiExceptionHandler, this, serverModificationMutex, product);

        return AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);
    }

    public ImprovedCoroutine CancelGooglePlayStoreSubscription(RDProduct product) {
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreateCancelGooglePlayStoreSubscriptionOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                googlePlayStoreInAppPurchaseManager, readerUiExceptionHandler, this, serverModificationMutex, product);

        return AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);
    }

    /// <summary>
    /// Only the two transient states are rolled back; every other state is left unchanged.
    /// </summary>
    public void CleanUpPurchases() {
        foreach (RDProduct tmpProduct in readerData.productCollection.Values) {
            // If those app was force quit during an pending operation the product may be stuck in pending state
            // We reset the product to a the non pending state that it was in before starting the operation.
            // Product will be in Active or NoActive.
            switch (tmpProduct.purchaseState) {
                case ProductPurchaseState.INITIATING_PURCHASE:
                    tmpProduct.purchaseState = ProductPurchaseState.NO_ACTIVE_PURCHASE;
                    break;
                case ProductPurchaseState.CANCELING_PURCHASE:
                    tmpProduct.purchaseState = ProductPurchaseState.ACTIVE_PURCHASE;
                    break;
            }
        }
    }

    public void WatchVerifyingPurchases() {
        foreach (RDPurchase tmpPurchase in readerData.purchaseCollection.Values) {
            WatchVerifyingPurchase(tmpPurchase);
        }
    }

    public ImprovedCoroutine UpdateAndCheckSubscriptionExpirations(PurchaseOperation.GetAppStateDelegate getAppState) {
        return UpdateAndCheckSubscriptionExpirations(getAppState, true);
    }

    public ImprovedCoroutine UpdateAndCheckSubscriptionExpirations(PurchaseOperation.GetAppStateDelegate getAppState,
                                                                   bool doSyncAndUpdate) {
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreateUpdateAndCheckSubscriptionExpirationsOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                readerUiExceptionHandler, this, serverModificationMutex, getAppState, doSyncAndUpdate);

        return AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);
    }

    public IDisposable StartRecurringSubscriptionExpirationUpdateAndCheck(
        PurchaseOperation.GetAppStateDelegate getAppState) {
        // Only one recurring checker may run at a time; dispose the existing handle before
        // starting another.
        if (recurringSubscriptionExpirationUpdateAndCheckStartCount > 0) {
            throw new InvalidOperationException(
                "Cannot start more than one recurring-subscription-expiration-update-and-check operation at the same time");
        }


        return new RecurringSubscriptionExpirationUpdateAndCheckHandle(this, getAppState);
    }

    // NB: For simplicity of design, this method must only be called after all verification operations have been
    // completed.  This method will block (via a yield) until all purchase operations have finished.  If this method
    // is called while there are still active purchase operations, then the operations will be cancelled.
    // This method is intended to be used only by the logic code that is managing application-process termination.
    public ImprovedCoroutine CancelAllPurchaseOperations() {
        // Note that we need to start a new coroutine to handle the logic of cancellation and waiting for abortion;
        // if we'd just directly returned the enumerator below as a return value then we would not have been able
        // to cancel the purchase operations.
        return coroutineManager.StartImprovedCoroutine(WaitForCancellationCompletionEnumerator());
    }

    /// <summary>
    /// Watches are keyed by purchaseId, so calling WatchVerifyingPurchases again adds no
    /// duplicates.
    /// </summary>
    private void WatchVerifyingPurchase(RDPurchase purchase) {
        if (purchase.state != EnumTypes.PurchaseState.VERIFYING) {
            // Only purchases that are being verified need to be watched.
            return;
        }

        // Ensure no one else is watching the verification of this purchase.
        if (activeWatchVerifyingPurchaseOperations.ContainsKey(purchase.purchaseId)) {
            return;
        }

        // Create a new watch operation and add it to the operation queue.
        PurchaseOperation newPurchaseOp =
            PurchaseOperation.CreateWatchVerifyingPurchaseOperation(
                coroutineManager, readerData, readerUserManager, downloadManager, popupFactories,
                readerUiExceptionHandler, this, serverModificationMutex, purchase);

        ImprovedCoroutine waitCoroutine = AddPurchaseOperationAndStartWaitingForCompletion(newPurchaseOp);

        // Track this operation separately so that the same purchase isn't watched twice.
        activeWatchVerifyingPurchaseOperations.Add(purchase.purchaseId, newPurchaseOp);

        // Start a coroutine that will remove the operation from the map when it finishes.
        coroutineManager.StartCoroutine(
            WaitForWatchVerifyingPurchaseOperationCompletionEnumerator(purchase.purchaseId, waitCoroutine));
    }

    /// <summary>
    /// Example: with active keys {0, 3} the next id is 4. Ids freed by finished operations can be
    /// reused once they are no longer the highest.
    /// </summary>
    private int GetNextPurchaseOperationId() {
        if (activePurchaseOperations.Count == 0) {
            // Empty map restarts numbering at 0.
            return 0;
        }

        int maxKey = 0;
        foreach (int curKey in activePurchaseOperations.Keys) {
            if (curKey > maxKey) {
                maxKey = curKey;
            }
        }

        return maxKey + 1;
    }

    /// <summary>
    /// The operation is registered before its wait coroutine starts, so CancelAllPurchaseOperations
    /// can see it at once.
    /// </summary>
    private ImprovedCoroutine AddPurchaseOperationAndStartWaitingForCompletion(PurchaseOperation newPurchaseOp) {
        // Add this purchase operation to the queue of executing ones.
        int purchaseOpId = GetNextPurchaseOperationId();
        activePurchaseOperations.Add(purchaseOpId, newPurchaseOp);

        // Start a coroutine to wait for and check the result of this operation.
        return coroutineManager.StartImprovedCoroutine(
            WaitForOperationCompletionEnumerator(purchaseOpId, newPurchaseOp));
    }

    private IEnumerator WaitForOperationCompletionEnumerator(int purchaseOpId, PurchaseOperation purchaseOp) {
        // Waits for the operation itself; the finally below removes it even when CheckForException
        // rethrows.
        yield return purchaseOp.UnityCoroutine;

        // Remove the operation from the list now that we're done.
        try {
            // The call below with check for, and throw, any exception that occurred while the operation was processed.
            // Take care to leave this inside try block in order to ensure proper removal of the purchase operation in
            // the presence of an exception.
            purchaseOp.CheckForException();
        }
        finally {
            activePurchaseOperations.Remove(purchaseOpId);
        }
    }

    private IEnumerator WaitForWatchVerifyingPurchaseOperationCompletionEnumerator(string purchaseId,
                                                                                   ImprovedCoroutine
                                                                                       waitForOperationCompletionCoroutine) {
        // Waits on the outer wait coroutine, so the ID is freed only after the operation has left
        // activePurchaseOperations.
        yield return waitForOperationCompletionCoroutine.UnityCoroutine;

        // Remove the operation from the list now that we're done.
        try {
            // The call below with check for, and throw, any exception that occurred while the operation was processed.
            // Take care to leave this inside try block in order to ensure proper removal of the purchase operation in
            // the presence of an exception.
            waitForOperationCompletionCoroutine.CheckForException();
        }
        finally {
            activeWatchVerifyingPurchaseOperations.Remove(purchaseId);
        }
    }

    /// <summary>
    /// Any operation added after this loop starts is not cancelled, but it is still waited for by
    /// the loop below.
    /// </summary>
    private IEnumerator WaitForCancellationCompletionEnumerator() {
        // Cancel all active purchase operations.
        foreach (PurchaseOperation curPurchaseOp in activePurchaseOperations.Values) {
            // Cancelling must not remove entries synchronously, or the dictionary would change
            // during enumeration; removal happens in WaitForOperationCompletionEnumerator.
            curPurchaseOp.CancelPurchase();
        }


        // Now, wait until all pending operations have completed.
        while (activePurchaseOperations.Count > 0) {
            yield return null;
        }
    }

    /// <summary>
    /// One acquirer per acquisition. Dispose releases only if this instance holds the lock, so
    /// disposing twice or disposing unacquired is harmless.
    /// </summary>
    private class ServerModificationMutexAcquirer : IDisposable, IServerModificationMutexAcquirer
    {
        private PurchaseManager purchaseManager;
        private bool hasAcquiredMutex;

        public ServerModificationMutexAcquirer(PurchaseManager purchaseManager) {
            this.purchaseManager = purchaseManager;
        }

        public ImprovedCoroutine WaitForMutexAcquisition() {
            return purchaseManager.coroutineManager.StartImprovedCoroutine(WaitForMutexAcquisitionEnumerator());
        }

        public void Dispose() {
            if (hasAcquiredMutex) {
                purchaseManager.serverModificationLocked = false;
                // Stamping the release time makes the next holder wait the full gap after this
                // change finishes.
                purchaseManager.lastServerModificationTime = DateTime.UtcNow;
                hasAcquiredMutex = false;
            }
        }

        private IEnumerator WaitForMutexAcquisitionEnumerator() {
            // Wait until the server modification mutext is available.
            while (purchaseManager.serverModificationLocked) {
                yield return null;
            }

            // Lock access to server modifications.
            purchaseManager.serverModificationLocked = true;
            hasAcquiredMutex = true;
            // Set first so the gap is measured from now, and the holder's own stamp governs until
            // release.
            purchaseManager.lastServerModificationTime = DateTime.UtcNow;


            // Enforce a wait time between successive server modifications.
            DateTime earliestNextModificationTime =
                purchaseManager.lastServerModificationTime.AddSeconds(InterServerModificationWaitTimeSecs);

            // Loops because WaitForSeconds can resume slightly early; the wait is checked again
            // against the clock.
            while (true) {
                DateTime now = DateTime.UtcNow;

                if (now < earliestNextModificationTime) {
                    TimeSpan waitTime = earliestNextModificationTime - now;

                    // TotalSeconds is positive here because now is earlier than the target time.
                    yield return new WaitForSeconds((float)waitTime.TotalSeconds);
                }
                else {
                    break;
                }
            }

            // Record the time as close as possible to the start of the actual server modification.
            purchaseManager.lastServerModificationTime = DateTime.UtcNow;
        }
    }

    public interface IServerModificationMutex
    {
        // Defines behavior for objects that can prevent more than one server modification from being underway
        // at the same time.
        IServerModificationMutexAcquirer GetMutexAcquirer();
    }

    public interface IServerModificationMutexAcquirer : IDisposable
    {
        // Used by PurchaseManager to control access, by asychronous operations, to data that can only be
        // modified by the server.

        // Blocks until the mutex is successfully acquired.  
        ImprovedCoroutine WaitForMutexAcquisition();

        // Releases a mutex that has previously been acquired.
        void Dispose();
    }

    private class ServerModificationMutex : IServerModificationMutex
    {
        // Provides access to a mutex that prevents multiple server-modification operations from being 
        // underway at the same time.

        private PurchaseManager purchaseManager;

        public ServerModificationMutex(PurchaseManager purchaseManager) {
            this.purchaseManager = purchaseManager;
        }

        /// <summary>
        /// Returns a fresh acquirer each time; exclusion comes from the shared flag on
        /// PurchaseManager, not from this object.
        /// </summary>
        public IServerModificationMutexAcquirer GetMutexAcquirer() {
            return new ServerModificationMutexAcquirer(purchaseManager);
        }
    }

    /// <summary>
    /// Counts itself in the start counter while alive; Dispose only sets a flag, so the loop ends
    /// at its next check, and an in-flight update may still finish.
    /// </summary>
    private class RecurringSubscriptionExpirationUpdateAndCheckHandle : IDisposable
    {
        // Periodically updates and checks subscription expirations until disposed.

        private PurchaseManager purchaseManager;
        private bool stopped;
        private PurchaseOperation.GetAppStateDelegate getAppState;

        public RecurringSubscriptionExpirationUpdateAndCheckHandle(PurchaseManager purchaseManager,
                                                                   PurchaseOperation.GetAppStateDelegate getAppState) {
            this.purchaseManager = purchaseManager;
            this.getAppState = getAppState;

            purchaseManager.recurringSubscriptionExpirationUpdateAndCheckStartCount++;

            // Start a Coroutine to perform the recurring operation.  That this is being done in the
            // constructor is important because we need to ensure there are no "gaps" in a 
            // Dispose-and-then-Create-a-new-one sequence that might lead to an unexpected subscription-expiration.
            IEnumerator recurringCoroutineEnumerator = RecurringSubscriptionExpirationUpdateAndCheckEnumerator();
            ImprovedCoroutine recurringCoroutine =
                purchaseManager.coroutineManager.StartImprovedCoroutine(recurringCoroutineEnumerator);
            // Detached so the loop runs on without anyone awaiting it; errors are caught inside
            // the loop instead.
            recurringCoroutine.Detach();
        }

        public void Dispose() {
            // Guard keeps repeated Dispose calls from decrementing the start count more than once.
            if (!stopped) {
                // This call is handled by signaling the loop to stop.
                this.stopped = true;

                this.purchaseManager.recurringSubscriptionExpirationUpdateAndCheckStartCount--;
            }
        }

        private IEnumerator RecurringSubscriptionExpirationUpdateAndCheckEnumerator() {
            // The first check runs 300 seconds after the start, not immediately; after Dispose,
            // one more wait and check may begin.
            while (!stopped) {
                // Wait for a while -- 5 minutes.
                yield return new WaitForSeconds(300.0f);

                ImprovedCoroutine updateAndCheckSubExpirCoroutine =
                    purchaseManager.UpdateAndCheckSubscriptionExpirations(getAppState);
                yield return updateAndCheckSubExpirCoroutine.UnityCoroutine;
                try {
                    updateAndCheckSubExpirCoroutine.CheckForException();
                }
                catch (ApplicationException e) {
                    // Log this exception but continue execution because otherwise we risk stopping the 
                    // 'recurring' subscription-expir-update-and-check operations.
                    Log.E("An exception was thrown while running a recurring subscription-expiration-update-and-check " +
                          "operation.  Exception details: {0} - {1}", e.GetType().FullName, e.Message);
                }
            }
        }
    }
}
