/*
 * Wraps coroutines so that any exception they raise is reported through an optional callback and
 * then raised again, and maps exceptions to a popup title and text. HandleExceptions starts a
 * second coroutine that waits for the first, pulls out its exception with CheckForException,
 * passes that exception and the caller's description of the activity to exceptionCallbackDelegate,
 * and rethrows it. The GetPopupDetails methods choose wording by exception type: purchase,
 * download and server API failures each get their own title and details, cancellations get none,
 * and anything else gets a generic message built from the same description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReaderUiExceptionHandler {
  /// <summary>
  /// Receives the exception and the activity description that was given to HandleExceptions, which
  /// may be null.
  /// </summary>
  public delegate void ExceptionCallbackDelegate(Exception e, string whileStr);


  /// <summary>
  /// Starts both the watched coroutine and the coroutine that follows it.
  /// </summary>
  private CoroutineManager coroutineManager;


  private ModalPopupManager popupManager;


  /// <summary>
  /// Optional; when it is left null, exceptions are rethrown without any notice.
  /// </summary>
  public ReaderUiExceptionHandler.ExceptionCallbackDelegate exceptionCallbackDelegate;


  public ReaderUiExceptionHandler(CoroutineManager coroutineManager, ModalPopupManager popupManager) {
    this.coroutineManager = coroutineManager;
    this.popupManager = popupManager;
  }


  /// <summary>
  /// Starts the enumerator as an improved coroutine and wraps it, so the caller gets back the
  /// watching coroutine rather than the inner one.
  /// </summary>
  public ImprovedCoroutine HandleExceptions(IEnumerator coroutineEnumerator, string whileStr) {
    return this.HandleExceptions(this.coroutineManager.StartImprovedCoroutine(coroutineEnumerator), whileStr);
  }


  /// <summary>
  /// Returns a new coroutine whose end follows the given one; the given coroutine keeps running on
  /// its own and is not restarted.
  /// </summary>
  public ImprovedCoroutine HandleExceptions(ImprovedCoroutine coroutine, string whileStr) {
    return this.coroutineManager.StartImprovedCoroutine(this.HandleExceptionsEnumerator(coroutine, whileStr));
  }


  private IEnumerator HandleExceptionsEnumerator(ImprovedCoroutine coroutine, string whileStr) {
    // Waiting first lets CheckForException see the final outcome of the watched coroutine.
    yield return coroutine.UnityCoroutine;
    Exception thrownException = null;
    try {
      coroutine.CheckForException();
    }
    catch (Exception e) {
      thrownException = e;
    }
    // When the watched coroutine failed, the callback runs first and the same exception is then
    // thrown from this enumerator, so the coroutine returned by HandleExceptions fails as well. A
    // clean run ends with no effect.
    if (thrownException != null) {
      if (this.exceptionCallbackDelegate != null) {
        this.exceptionCallbackDelegate.Invoke(thrownException, whileStr);
      }
      throw thrownException;
    }
  }


  /// <summary>
  /// Returns false with both outputs null for OperationCanceledException; otherwise it hands off by
  /// type, and unmatched exceptions get the generic Error text. For example, whileStr "loading the
  /// library" gives "An error occurred while loading the library." followed by the support line,
  /// while a null whileStr shortens it to "An error occurred.".
  /// </summary>
  private bool GetPopupDetailsForException(Exception e, string whileStr, out string popupTitle, out string popupText) {
    popupTitle = null;
    popupText = null;
    bool result;
    // Cancellation is tested first, so it takes precedence for any exception type that would also
    // match a later branch.
    if (e is OperationCanceledException) {
      result = false;
    }
    else if (e is PurchaseException) {
      result = this.GetPopupDetailsForPurchaseException((PurchaseException)e, whileStr, out popupTitle, out popupText);
    }
    else if (e is DownloadException) {
      result = this.GetPopupDetailsForDownloadException((DownloadException)e, whileStr, out popupTitle, out popupText);
    }
    else if (e is ReaderServerApiException) {
      result = this.GetPopupDetailsForReaderServerApiException((ReaderServerApiException)e, whileStr, out popupTitle, out popupText);
    }
    else {
      popupTitle = "Error";
      string whileText = (whileStr == null) ? string.Empty : (" while " + whileStr);
      popupText = string.Format("An error occurred{0}.\n\nPlease contact Calmenia customer support for assistance.", whileText);
      result = true;
    }
    return result;
  }


  /// <summary>
  /// Builds the Purchase Error text from two parts: a description of the operation and product, and
  /// a details sentence chosen by exception subtype.
  /// </summary>
  private bool GetPopupDetailsForPurchaseException(PurchaseException e, string whileStr, out string popupTitle, out string popupText) {
    popupTitle = "Purchase Error";
    string operationVerb;
    string retryVerb;
    // CANCELING uses "canceling" in both places; every other operation type reads "processing" in
    // the description and "making" in the retry advice.
    switch (e.OperationType) {
    case PurchaseExceptionOperationType.CANCELING:
      operationVerb = "canceling";
      retryVerb = "canceling";
      break;
    default:
      operationVerb = "processing";
      retryVerb = "making";
      break;
    }
    string purchaseDescription = string.Format("{0} your purchase", operationVerb);
    // Without a product the description stays short, e.g. "processing your purchase". With a book
    // named Atlas it becomes "processing your purchase of the book "Atlas"".
    if (e.Product != null) {
      string productTypeStr;
      // Both subscription kinds share the word "subscription", and any other product type falls
      // back to "product".
      switch (e.Product.productType) {
      case EnumTypes.ProductType.BOOK:
        productTypeStr = "book";
        break;
      case EnumTypes.ProductType.CREDIT_SUBSCRIPTION:
      case EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION:
        productTypeStr = "subscription";
        break;
      default:
        productTypeStr = "product";
        break;
      }
      purchaseDescription = string.Format("{0} of the {1} \"{2}\"", purchaseDescription, productTypeStr, e.Product.name);
    }
    string detailsText = null;
    if (e is PurchaseReaderServerConnectionException) {
      detailsText = string.Format("There was a problem while contacting the Auracle server.  Please make sure you are connected to the internet and then try {0} the purchase again.  If the problem persists, please contact Calmenia customer support.", retryVerb);
    }
    else if (e is PurchaseServerApiVersionNoLongerSupportedException) {
      detailsText = string.Format("Your version of the Auracle app appears to be out-of-date and is no longer supported by the Auracle server.  Please update the app to the latest version and then try {0} this purchase again.  If the problem persists, please contact Calmenia customer support.", retryVerb);
    }
    else if (e is PurchaseServerDownForMaintenanceException) {
      detailsText = string.Format("The Auracle server is currently unavailable while maintenance is being performed.  Please try {0} this purchase again once the maintenance on the Auracle server is complete.", retryVerb);
      // When the maintenance exception wraps a server API error, the server's own error message is
      // appended after a blank line.
      if (e.InnerException is ReaderServerApiErrorException) {
        ReaderServerApiErrorException apiErrorException = (ReaderServerApiErrorException)e.InnerException;
        detailsText = string.Format("{0}\n\nMessage from the server administrator:\n\n{1}", detailsText, apiErrorException.ErrorMessage);
      }
    }
    else if (e is PurchaseBadUserSessionException) {
      detailsText = string.Format("You are no longer authenticated with the Auracle server.  Please reauthenticate by pressing the refresh button in the upper-left corner of the screen.  Then try {0} this purchase again.  If the problem persists, please contact Calmenia customer support.", retryVerb);
    }
    else if (e is PurchaseBadUserAccountException) {
      detailsText = "There appears to be a problem with your Auracle account.  Please contact Calmenia customer support for assistance.";
    }
    else if (e is PurchasePurchaseInProgressException) {
      detailsText = string.Format("You appear to be making a purchase on another device.  Please complete or cancel your other purchase and then trying {0} this purchase again.  If the problem persists, please contact Calmenia customer support.", retryVerb);
    }
    else {
      // PurchaseCanceledException ends here with false and a null text, while popupTitle keeps the
      // value set at the top. Any other unmatched subtype gets the generic retry advice.
      if (e is PurchaseCanceledException) {
        popupText = null;
        return false;
      }
      detailsText = string.Format("Please wait a little while and try {0} the purchase again.  If the problem persists, please contact Calmenia customer support.", retryVerb);
    }
    // Example: a failed book purchase reads "An error occurred while processing your purchase of
    // the book "Atlas"." then a blank line, then the chosen details.
    popupText = string.Format("An error occurred while {0}.\n\n{1}", purchaseDescription, detailsText);
    return true;
  }


  /// <summary>
  /// Builds the Download Error text from a fixed lead sentence and one details sentence picked by
  /// exception subtype. whileStr plays no part in the text, and the result is always true.
  /// </summary>
  private bool GetPopupDetailsForDownloadException(DownloadException e, string whileStr, out string popupTitle, out string popupText) {
    popupTitle = "Download Error";
    string detailsText = null;
    // Each branch passes an empty argument array to string.Format; none of these texts contains a
    // placeholder, so each comes out exactly as written.
    if (e is DownloadReaderServerConnectionException) {
      detailsText = string.Format("There was a problem while contacting the Auracle server.  Please make sure you are connected to the internet and then try download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadServerApiVersionNoLongerSupportedException) {
      detailsText = string.Format("Your version of the Auracle app appears to be out-of-date and is no longer supported by the Auracle server.  Please update the app to the latest version and then try download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadServerDownForMaintenanceException) {
      detailsText = string.Format("The Auracle server is currently unavailable while maintenance is being performed.  Please try download the book again once the maintenance on the Auracle server is complete.", new object[0]);
      // As with purchases, a wrapped server API error adds the administrator's message below the
      // maintenance notice.
      if (e.InnerException is ReaderServerApiErrorException) {
        ReaderServerApiErrorException apiErrorException = (ReaderServerApiErrorException)e.InnerException;
        detailsText = string.Format("{0}\n\nMessage from the server administrator:\n\n{1}", detailsText, apiErrorException.ErrorMessage);
      }
    }
    else if (e is DownloadBadUserSessionException) {
      detailsText = string.Format("You are no longer authenticated with the Auracle server.  Please reauthenticate by pressing the refresh button in the upper-left corner of the screen.  Then try download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadFailedToDownloadException) {
      detailsText = string.Format("There is an error while downloading the book Please wait a little while and try download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadBookEngineNotSupportedException) {
      detailsText = string.Format("This book is not supported in the current version of the app Please update the app and try again. If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadFailedToUnzipException) {
      detailsText = string.Format("The book failed to install. Please try to download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadBookRevisionNotAvailableException) {
      detailsText = string.Format("The book you are trying to download is not avalible anymore.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadFailedToOperateException) {
      detailsText = string.Format("The book failed to download. Please try to download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadBookEngineOutdatedException) {
      detailsText = string.Format("Your version of the StoreAlive app appears to be out-of-date and the book you're trying to download is not supported.  Please update the app to the latest version and then try download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else if (e is DownloadBookRevisionOutdatedException) {
      detailsText = string.Format("This book uses features no longer supported by your version of the StoriesAlive App. Before trying again, please use the 'Update' latest version and then try download the book button in this App to download the book's latest version. If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    else {
      // Any other download failure, including a plain DownloadException, gets the generic
      // wait-and-retry text.
      detailsText = string.Format("Please wait a little while and try download the book again.  If the problem persists, please contact Calmenia customer support.", new object[0]);
    }
    popupText = string.Format("An error occurred while download the book.\n\n{0}", detailsText);
    return true;
  }


  /// <summary>
  /// Builds the Server Error text, whose details sentence names the activity through whileStr. A
  /// null whileStr leaves that gap empty, because string.Format writes null arguments as empty
  /// text.
  /// </summary>
  private bool GetPopupDetailsForReaderServerApiException(ReaderServerApiException e, string whileStr, out string popupTitle, out string popupText) {
    popupTitle = "Server Error";
    string detailsText = null;
    // These two checks are separate ifs rather than an else chain, and the if/else that follows
    // assigns detailsText in both of its branches, so that later choice is the one that stays.
    if (e is LowLevelReaderServerApiException) {
      detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
    }
    if (e is ReaderServerApiServerConnectionException) {
      detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
    }
    if (e is ReaderServerApiErrorException) {
      ReaderServerApiErrorException apiErrorException = (ReaderServerApiErrorException)e;
      // Error codes are matched in three nested switches: the version and maintenance codes first,
      // then the account codes, then the session codes. Any other code falls through to the
      // innermost default.
      switch (apiErrorException.ErrorCode) {
      case EnumTypes.ServerAPIError.SERVER_API_VERSION_NO_LONGER_SUPPORTED:
        detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
        break;
      case EnumTypes.ServerAPIError.SERVER_DOWN_FOR_MAINTENANCE:
        detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
        break;
      default:
        switch (apiErrorException.ErrorCode) {
        case EnumTypes.ServerAPIError.UNKNOWN_USER_ACCOUNT:
        case EnumTypes.ServerAPIError.BLOCKED_USER_ACCOUNT:
        case EnumTypes.ServerAPIError.CLOSED_USER_ACCOUNT:
          detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
          break;
        default:
          switch (apiErrorException.ErrorCode) {
          case EnumTypes.ServerAPIError.SESSION_EXPIRED:
          case EnumTypes.ServerAPIError.SESSION_STALE:
          case EnumTypes.ServerAPIError.INVALID_SESSION:
            detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
            break;
          default:
            detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
            break;
          }
          break;
        }
        break;
      }
    }
    else {
      detailsText = string.Format("There was a problem while {0}. Please make sure you are connected to the internet and then try the request again.  If the problem persists, please contact Calmenia customer support.", whileStr);
    }
    // The final text is a fixed lead sentence, a blank line, and the details chosen above; the
    // method always returns true.
    popupText = string.Format("An error occurred while contacting to the Auracle server.\n\n{0}", detailsText);
    return true;
  }
}
