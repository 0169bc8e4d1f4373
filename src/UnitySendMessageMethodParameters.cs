/*
 * Each class named after a message holds that message's payload. Most carry a resultCallbackId,
 * the callback that receives the outcome of the call. The register…Callback and
 * …NotificationParameter classes add a second id, the callback that the registered event or
 * notification is sent to. The classes ending in Result hold data going the other way, and only
 * the two with a constructor fill their field there.
 */
using System.Collections.Generic;

/// <summary>
/// These classes mirror the JSON messages that native code sends to UnitySendMessageMethod and the
/// values it gets back. Field names must match the JSON keys exactly, since LitJson maps them by
/// name. Callback ids are native interop callback ids; enums travel as their int values.
/// </summary>
public class CallUnityCallbackParameter {
	/// <summary>
	/// callbackId names the callback to run, callbackArg is its single argument, sent as a string,
	/// and resultCallbackId is told when the call has finished.
	/// </summary>
	public int		callbackId;
	public string	callbackArg;
	public int		resultCallbackId;
}

public class registerExceptionHandlerParameter {
	public int	exceptionCallbackId;
	public int	resultCallbackId;
}

public class exceptionCallbackResult {
	/// <summary>
	/// The error travels as a structured NativeInteropError, and whileStr adds free text.
	/// </summary>
	public NativeInteropError	error;
	public string				whileStr;
}

public class registerAnalyticsCallbackParameter {
	public int	analyticsCallbackId;
	public int	resultCallbackId;
}

public class analyticsCallbackResult {
	public string						eventName;
	/// <summary>
	/// detail is a flat string-to-string map, so any event detail must already be text before it is
	/// put in.
	/// </summary>
	public Dictionary<string, string>	detail;
}

public class registerStartDownloadCallbackParameter {
	public int	startDownloadCallbackId;
	public int	resultCallbackId;
}

public class registerDownloadCompleteCallbackParameter {
	public int	downloadCompleteCallbackId;
	public int	resultCallbackId;
}

/// <summary>
/// The two Google Play Store callback ids are optional; without both, no in-app purchase manager
/// is built.
/// </summary>
public class InitializeReaderNativeStoreUiBackEndParameter {
	public int	createMessagePopupCallbackId;
	public int	createYesNoConfirmationPopupCallbackId;
	public int	createIndeterminateProgressPopupCallbackId;
	public int	createPurchaseConfirmationPopupCallbackId;
	/// <summary>
	/// These ids are nullable, so a key left out of the JSON reads as null instead of 0, and an
	/// absent callback is told apart from id 0.
	/// </summary>
	public int?	googlePlayStoreInAppPurchaseManagerPerformPurchaseCallbackId;
	public int?	googlePlayStoreInAppPurchaseManagerGetPurchaseDetailsCallbackId;
	public int	readerDataLoadedCallbackId;
	public int	resultCallbackId;
}

public class ReaderDataLoadedCallbackResult {
	public bool	readerDataFileExists;

	public ReaderDataLoadedCallbackResult(bool readerDataFileExists) {
		this.readerDataFileExists = readerDataFileExists;
	}
}

public class WaitForStartupCompletionParameter {
	/// <summary>
	/// Unlike most parameters, this one has no resultCallbackId; onStartupCompletionCallbackId is
	/// its only callback.
	/// </summary>
	public int	onStartupCompletionCallbackId;
}

public class factoryResetParameter {
	public int	resultCallbackId;
}

public class readerDataResetParameter {
	public int	resultCallbackId;
}

/// <summary>
/// The email and password fields match the arguments of ReaderUserManager.loginUser(string,
/// string), as registerUserParameter's fields match registerUser(string, string).
/// </summary>
public class loginUserParameter {
	public string	emailAddress;
	public string	password;
	public int		resultCallbackId;
}

public class registerUserParameter {
	public string	emailAddress;
	public string	password;
	public int		resultCallbackId;
}

public class resetPasswordParameter {
	public string	emailAddress;
	public int		resultCallbackId;
}

/// <summary>
/// There is no email address here; ReaderUserManager.changePassword takes the address from the
/// stored user.
/// </summary>
public class changePasswordParameter {
	public string	originalPassword;
	public string	newPassword;
	public int		resultCallbackId;
}

public class downloadBookRevisionParameter {
	public string			bookId;
	public BookRevisionType	type;
	public int				resultCallbackId;
}

public class registerDetachDownloadCompleteNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class updateAllBookRevisionParameter {
	public int	resultCallbackId;
}

public class startBookRevisionParameter {
	public string			bookId;
	public BookRevisionType	type;
	public int				onLaunchedCallbackId;
	public int				onExitCallbackId;
	public int				resultCallbackId;
}

public class getDisplayCollectionParameter {
	public int	resultCallbackId;
}

public class getProductListByIdParameter {
	public string	productListId;
	public int		resultCallbackId;
}

public class getLibraryListByIdParameter {
	public string	libraryListId;
	public int		resultCallbackId;
}

public class getProductByIdParameter {
	public string	productId;
	public int		resultCallbackId;
}

public class getBookByIdParameter {
	public string	bookId;
	public int		resultCallbackId;
}

public class getMarketingSlotByIdParameter {
	public string	marketingSlotId;
	public int		resultCallbackId;
}

public class getPurchaseByIdParameter {
	public string	purchaseId;
	public int		resultCallbackId;
}

public class getPurchasableBookListSubscriptionProductParameter {
	public int	resultCallbackId;
}

public class getCurrentSubscriptionOwnershipParameter {
	public int	resultCallbackId;
}

public class getUserInfoParameter {
	public int	resultCallbackId;
}

/// <summary>
/// userName carries the user's email address.
/// </summary>
public class userInfoResult {
	public string	userId;
	public string	userName;
	public string	sessionId;
}

public class displayCollectionChangedNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class productListChangedNotificationParameter {
	public string	productListId;
	public int		notificationCallbackId;
	public int		resultCallbackId;
}

public class libraryListChangedNotificationParameter {
	public string	libraryListId;
	public int		notificationCallbackId;
	public int		resultCallbackId;
}

public class productChangedNotificationParameter {
	public string	productId;
	public int		notificationCallbackId;
	public int		resultCallbackId;
}

public class bookChangedNotificationParameter {
	public string	bookId;
	public int		notificationCallbackId;
	public int		resultCallbackId;
}

public class bookRevisionDownloadProgressChangedNotificationParameter {
	public string	revisionId;
	public int		notificationCallbackId;
	public int		resultCallbackId;
}

public class marketingSlotChangedNotificationParameter {
	public string	marketingSlotId;
	public int		notificationCallbackId;
	public int		resultCallbackId;
}

public class currentSubscriptionOwnershipChangedNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class userInfoChangedNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class getUserSettingParameter {
	public int	resultCallbackId;
}

public class userSettingChangedNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class setUserSettingParameter {
	/// <summary>
	/// shouldAutoUpdate is the only setting this message can change.
	/// </summary>
	public bool	shouldAutoUpdate;
	public int	resultCallbackId;
}

public class getServerDetailListParameter {
	public int	resultCallbackId;
}

/// <summary>
/// currentServerHost is the index of the active host in serverDetailList, or -1 when the active
/// host is not in the list.
/// </summary>
public class getServerDetailListResult {
	public RDServerDetail[]	serverDetailList;
	/// <summary>
	/// The initializer makes -1 the value until an index is assigned, so a result whose host
	/// matched nothing keeps -1; 0 means the first entry of serverDetailList.
	/// </summary>
	public int				currentServerHost = -1;
}

public class serverSettingChangedNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class setServerHostParameter {
	public string	serverHost;
	public int		resultCallbackId;
}

public class getShouldPlayIntroVideoParameter {
	public int	resultCallbackId;
}

public class setShouldPlayIntroVideoParameter {
	public bool	shouldPlayIntroVideo;
	public int	resultCallbackId;
}

public class initiatePurchaseParameter {
	public string	productId;
	public int		resultCallbackId;
}

public class getSubscriptionManagementUrlParameter {
	public string	productId;
	public string	refreshUrl;
	public int		resultCallbackId;
}

public class getSubscriptionManagementUrlResult {
	public string	url;

	public getSubscriptionManagementUrlResult(string url) {
		this.url = url;
	}
}

public class performGooglePlayStorePurchaseParameter {
	public string	productId;
	public int		resultCallbackId;
}

public class cancelGooglePlayStoreSubscriptionParameter {
	public string	productId;
	public int		resultCallbackId;
}

public class applyPromoCodeParameter {
	public string	promoCode;
	public int		resultCallbackId;
}

public class getServerApiVersionParameter {
	public int	resultCallbackId;
}

public class getReadingLevelFilterParameter {
	public int	resultCallbackId;
}

public class setReadingLevelFilterParameter {
	public List<ReadingLevel>	readingLevelFilter;
	public int					resultCallbackId;
}

public class readingLevelFilterChangedNotificationParameter {
	public int	notificationCallbackId;
	public int	resultCallbackId;
}

public class getAppLaunchMarketingImageParameter {
	public int	resultCallbackId;
}

/// <summary>
/// Sent when a book download transfer starts or resumes. The fraction is of totalSize, 0 when the
/// total is unknown.
/// </summary>
public class bookDownloadTransferStartCallbackResult {
	public string						bookId;
	public string						bookVariant;
	public string						bookName;
	public string						bookRevision;
	/// <summary>
	/// isFree and backgrounded are strings, not bools, so they hold whatever text native code sends
	/// and have to be compared as strings.
	/// </summary>
	public string						isFree;
	public string						backgrounded;
	/// <summary>
	/// headerField is object-valued, so each header value keeps whatever JSON type it arrived as: a
	/// string, a number or a nested value.
	/// </summary>
	public Dictionary<string, object>	headerField;
	/// <summary>
	/// For example, 0.25 means a quarter of totalSize was already present when the transfer
	/// started.
	/// </summary>
	public double						startFraction;
	public string						startReason;
	/// <summary>
	/// Sizes are ints, so they hold at most 2,147,483,647 bytes.
	/// </summary>
	public int							startSize;
	public string						remoteUrl;
	public int							totalSize;
}

/// <summary>
/// Sent when a book download transfer stops, for whatever reason. Sizes are in bytes; errorObject
/// is null unless the transfer failed.
/// </summary>
public class bookDownloadTransferStopCallbackResult {
	public string						bookId;
	public string						bookVariant;
	public string						bookName;
	public string						bookRevision;
	public string						isFree;
	public string						backgrounded;
	public int							elapsedTimeMilliseconds;
	public int							elapsedTime;
	public string						errorDetails;
	/// <summary>
	/// This is null on a stop without failure; errorDetails gives text next to the structured
	/// error.
	/// </summary>
	public NativeInteropError			errorObject;
	public Dictionary<string, object>	headerField;
	public string						remoteUrl;
	public double						startFraction;
	/// <summary>
	/// stopFraction, like startFraction, is a fraction of totalSize: for example, 0.75 means three
	/// quarters were present when the transfer stopped.
	/// </summary>
	public double						stopFraction;
	public double						transferFraction;
	public int							startSize;
	public int							stopSize;
	public string						stopReason;
	/// <summary>
	/// totalSize stays 0 when the total was unknown, which is why the fractions stay 0 then.
	/// </summary>
	public int							totalSize;
	public double						transferRate;
	public int							transferSize;
}
