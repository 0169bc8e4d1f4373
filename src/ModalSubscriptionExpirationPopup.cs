/*
 * Drives a modal popup for an expired book-list subscription, offering four actions: check for
 * renewals, buy a renewal, quit, or let it lapse. Each button starts a detached coroutine through
 * the UI exception handler. These coroutines record the outcome in popupExitMode and clear
 * popupEnabled while they run. On the next draw, DrawWindow returns the recorded mode, which the
 * popup manager takes as the result before closing the window. Callers yield on UnityCoroutine and
 * then read GetExitMode.
 */
using System;
using System.Collections;
using UnityEngine;

public class ModalSubscriptionExpirationPopup
{
    public enum ExitMode
    {
        DISMISSED,
        DISMISSED_DUE_TO_USER_CHANGE,
        LEFT_APPLICATION
    };

    private CoroutineManager coroutineManager;
    private ModalPopupManager popupManager;
    private ReaderUiExceptionHandler readerUiExceptionHandler;
    private ReaderData readerData;
    private ReaderUserManager readerUserManager;
    private PurchaseManager purchaseManager;
    private RDProduct expiringSubscriptionProduct;
    private RDOwnership expiringSubscriptionOwnership;
    private PurchaseOperation.GetAppStateDelegate getAppState;

    private string mainLabelText;
    /// <summary>
    /// Null while the popup should stay open; once set, the next draw ends the popup with this
    /// value.
    /// </summary>
    private ExitMode? popupExitMode;
    private ModalPopupManager.ModalPopupCoroutineWithReturn<object> internalCoroutine;
    private bool popupEnabled = true;

	public ModalSubscriptionExpirationPopup(CoroutineManager coroutineManager, ModalPopupManager popupManager, ReaderUiExceptionHandler readerUiExceptionHandler, ReaderData readerData, ReaderUserManager readerUserManager, PurchaseManager purchaseManager, RDProduct expiringSubscriptionProduct, PurchaseOperation.GetAppStateDelegate getAppState)
	{
		this.coroutineManager = coroutineManager;
        this.popupManager = popupManager;
        this.readerUiExceptionHandler = readerUiExceptionHandler;
		this.readerData = readerData;
        this.readerUserManager = readerUserManager;
        this.purchaseManager = purchaseManager;
		this.expiringSubscriptionProduct = expiringSubscriptionProduct;
        this.getAppState = getAppState;

		// Only book-list subscriptions are accepted, because the ownership lookup below matches on
		// bookListId.
		if (expiringSubscriptionProduct.productType != EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION)
        {
            throw new ArgumentException("Cannot create ModalSubscriptionExpirationPopup for a non-book-list-subscription product");
        }

		// Takes the first book-list-subscription ownership with the same bookListId; if there is
		// none, construction fails.
		foreach (RDOwnership ownership in readerData.ownershipCollection.Values)
		{
			if ((ownership.ownershipType == EnumTypes.OwnershipType.BOOK_LIST_SUBSCRIPTION) && (ownership.bookListId == expiringSubscriptionProduct.bookListId))
			{
				expiringSubscriptionOwnership = ownership;
				break;
			}
		}
        if (expiringSubscriptionOwnership == null)
        {
            throw new ArgumentException("Cannot create ModalSubscriptionExpirationPopup for a book-list-subscription product " +
                "that does not have a corresponding book-list-subscription ownership record");
        }

		mainLabelText = String.Format("It appears that your \"{0}\" subscription has expired.\n\n" +
                "If you have not canceled your subscription, you can check " +
                "the Auracle server for pending renewals.  If no renewals are found, please contact Calmenia customer " +
                "support for assistance.\n\n" +
                "If you have canceled your subscription, you may purchase a " +
                "renewal, exit the app, or let your subscription expire.  If you let your subscription expire, " +
                "you will lose access to any books you have not purchased ala carte.", expiringSubscriptionProduct.name);

        internalCoroutine = popupManager.CreateModalPopupWithReturn<object>(new Vector2(400, 200), DrawWindow, "Your Subscription Has Expired");
	}

	public Coroutine UnityCoroutine
	{
		get { return internalCoroutine.UnityCoroutine; }
	}

    public ExitMode GetExitMode()
    {
        // This is the boxed ExitMode that DrawWindow returned. GetReturnValue rethrows if the draw
        // code threw, and null means the popup hasn't finished.
        object objExitMode = internalCoroutine.GetReturnValue();
        if (objExitMode == null)
        {
            throw new InvalidOperationException("No exit mode available for subscription-expiration popup");
        }
        return (ExitMode)objExitMode;
    }

	private object DrawWindow(int windowId, bool enabled)
	{
        // Returning non-null here is what completes the popup; the window is not drawn on that
        // pass.
        if (popupExitMode != null)
        {
            return popupExitMode.Value;
        }

        // popupEnabled is passed to the saver while the buttons are drawn, and the action
        // coroutines clear it while they run.
        using (new UnityGuiEnabledSaver(popupEnabled))
        {
            DrawWindowInner(windowId, enabled);
        }

        return null;
	}

	private void DrawWindowInner(int windowId, bool enabled)
    {
		GUILayout.BeginVertical();
		GUILayout.Label(mainLabelText);

		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
        GUILayout.BeginVertical();

        // A shared 200-pixel width keeps the two rows of buttons aligned.
        GUILayoutOption buttonWidth = GUILayout.Width(200);

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Check For Renewals", buttonWidth))
		{
			// Detach lets the coroutine run on its own, and the string describes the action to the
			// exception handler.
			readerUiExceptionHandler.HandleExceptions(CheckForRenewals(), "checking for subscription renewals").Detach();
		}
        if (GUILayout.Button("Purchase Renewal", buttonWidth))
        {
            readerUiExceptionHandler.HandleExceptions(PurchaseRenewal(), "processing your subscription renewal purchase").Detach();
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Exit The App", buttonWidth))
        {
            readerUiExceptionHandler.HandleExceptions(ExitApplication(), "exiting the app").Detach();
        }
        if (GUILayout.Button("Let It Expire", buttonWidth))
        {
            readerUiExceptionHandler.HandleExceptions(ExpireSubscription(), "expiring your subscription").Detach();
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
    }

    private IEnumerator CheckForRenewals()
    {
        // Show an indeterminate progress popup while checking for renewals
        var indeterminateProgressPopup = new ModalIndeterminateProgressPopup(coroutineManager, popupManager, "Checking For Renewals", "Please wait");
        // The using block disposes the progress popup's handle on every exit path, including the
        // early yield break.
        using (indeterminateProgressPopup.DisplayPopup())
        {
            // first check if we are in the middle of switching user, if not, continue on validateUserSessionCoroutine and syncAndUpdateDataCoroutine
            ImprovedCoroutineWithReturn<bool> validateUserSessionCoroutine = readerUserManager.validateUserSession();
            yield return validateUserSessionCoroutine.UnityCoroutine;
            bool userChanged = !validateUserSessionCoroutine.GetReturnValue();
            if (userChanged)
            {
                popupExitMode = ExitMode.DISMISSED_DUE_TO_USER_CHANGE;
                yield break;
            }
		    ImprovedCoroutine syncAndUpdateDataCoroutine = readerData.synchronizeAndUpdateData();
            yield return syncAndUpdateDataCoroutine.UnityCoroutine;
            syncAndUpdateDataCoroutine.CheckForException();   // If synchronizing/updating data threw an exception, rethrow that here
        }

        // We've gotten any renewals available.  Check the state of our expiring subscription ownership to
        // determine if we found a renewal, and notify the user as to whether or not that's the case.
        if (expiringSubscriptionOwnership.subscriptionExpirationState == SubscriptionExpirationState.NOT_EXPIRED)
        {
            // The message popup is added on top of this one, so the manager draws this popup
            // disabled while the message shows.
            var messagePopup = new ModalMessagePopup(popupManager, "Subscription Renewed", "Your subscription has been successfully renewed.\n\nThank your for your purchase.", "Ok");
            yield return messagePopup.UnityCoroutine;
            // Rethrows anything the message popup's draw code threw, before the exit mode is set.
            messagePopup.CheckForException();
            
            popupExitMode = ExitMode.DISMISSED;
        }
        else
        {
            // popupExitMode stays null here, so after this message the expiration popup stays open
            // for another choice.
            var messagePopup = new ModalMessagePopup(popupManager, "No Renewals Found", "No renewals could be found for your subscription.\n\n" +
                "If you have not canceled your subscription, please contact Calmenia customer support for assistance.", "Ok");
            yield return messagePopup.UnityCoroutine;
            messagePopup.CheckForException();
        }
    }

    private IEnumerator PurchaseRenewal()
    {
        // Disable this popup's user interface while we initiate the purchase.
        popupEnabled = false;
        // Captured before the purchase so the finally block can tell whether the signed-in user
        // changed during it.
        string origUserId = readerData.user.userId;
        try
        {
			var initiatePurchaseCoroutine = purchaseManager.InitiatePurchase(expiringSubscriptionProduct, getAppState);
            yield return initiatePurchaseCoroutine.UnityCoroutine;
            initiatePurchaseCoroutine.CheckForException();

			// Set only after InitiatePurchase finishes without an exception.
			popupExitMode = ExitMode.LEFT_APPLICATION;
        }
        finally
        {
			// Runs on both success and exception. A user change overrides LEFT_APPLICATION, and
			// after an exception it is the only way an exit mode gets set.
			if (origUserId != readerData.user.userId)
			{
				popupExitMode = ExitMode.DISMISSED_DUE_TO_USER_CHANGE;
			}

			// Reenable this popup's user interface
            popupEnabled = true;
        }
    }

    private IEnumerator ExitApplication()
    {
        // Disable this popup's user interface while we initiate the exit of the application.
        popupEnabled = false;
        try
        {
            // Waiting one frame lets the greyed-out buttons be drawn before Application.Quit. Quit
            // can return without ending the process, as in the editor, so the finally re-enables
            // the UI.
            yield return null;
            Application.Quit();
        }
        finally
        {
            popupEnabled = true;
        }
    }

    private IEnumerator ExpireSubscription()
    {
        // Disable this popup's user interface while we update ownership records.
        popupEnabled = false;
        try
        {
            // As in ExitApplication, one frame passes with the buttons disabled before the change.
            yield return null;
            // Sets the state on the record taken from readerData's ownership collection at
            // construction, then closes the popup as dismissed.
            expiringSubscriptionOwnership.subscriptionExpirationState = SubscriptionExpirationState.EXPIRED;
            popupExitMode = ExitMode.DISMISSED;
        }
        finally
        {
            // Reenable this popup's user interface
            popupEnabled = true;
        }
    }
}
