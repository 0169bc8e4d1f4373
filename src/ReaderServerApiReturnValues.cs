/*
 * Plain data holders, one for each server API call result, with no behaviour and only public,
 * mutable fields. Most calls come in pairs: a GetChanged* result lists ids with an optional
 * lastModifiedTime, and the matching Get*Details result holds a list of detail objects keyed by
 * the same kind of id. Value-typed fields that may be missing are nullable, which matches the null
 * the optional member readers return. String and list fields, being references, can be null
 * whatever the reply held.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class ReaderServerApiCreateAndAuthenticateAnonymousAccountReturnValue
{
    public string userUuid;
    public string sessionId;
}

public class ReaderServerApiGetChangedProductsReturnValue
{
    public List<string> productIds;
    /// <summary>
    /// Nullable, so a result without a timestamp can be told apart from one that has one.
    /// </summary>
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetProductDetailsReturnValue
{
    public List<ReaderServerApiGetProductDetailsReturnValueProductDetails> productDetails;
}

public class ReaderServerApiGetProductDetailsReturnValueProductDetails
{
    public string productId;

    /// <summary>
    /// Non-nullable, unlike ageCategory below, so an unassigned field still holds the enum's zero
    /// value rather than null.
    /// </summary>
    public EnumTypes.ProductType productType;
    public string name;
    public string shortDescription;
    public string longDescription;
    public string smallThumbnailUrl;
    public string largeThumbnailUrl;
    public string coverflowImageUrl;
    public List<string> screenshotUrls;
    /// <summary>
    /// An unassigned non-nullable DateTime reads as DateTime.MinValue, not as "missing".
    /// </summary>
    public DateTime releaseDate;
    public DateTime lastModifiedTime;
    public List<string> availableDistributionChannels;
    public string appleAppStoreProductCode;
    public string googlePlayStoreProductCode;
    public string amazonAppstoreProductCode;
    public EnumTypes.AgeCategory? ageCategory;
    public string bookId;
    public int? durationOfSubscriptionPeriod;
    public int? creditsPerSubscriptionPeriod;
    public string bookListId;
    public bool? isFpsProduct;
    /// <summary>
    /// decimal keeps prices exact in base ten, which double would not do for amounts such as 0.10.
    /// </summary>
    public decimal? price;
    public string tags;
}

public class ReaderServerApiGetChangedCuratedProductListsReturnValue
{
    public List<string> curatedProductListIds;
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetCuratedProductListDetailsReturnValue
{
    public List<ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails> curatedProductListDetails;
}

public class ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails
{
    public string curatedProductListId;
    public string name;
    public string handle;
    public List<string> productIds;
    public DateTime lastModifiedTime;
}

public class ReaderServerApiGetChangedMarketingSlotsReturnValue
{
    public List<string> marketingSlotIds;
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetMarketingSlotDetailsReturnValue
{
    public List<ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails> marketingSlotDetails;
}

public class ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails
{
    public string marketingSlotId;
    public string handle;
    public DateTime lastModifiedTime;
    public string smallImageUrl;
    public string largeImageUrl;
    public string upsellImageUrl;
    public string productId;
    public string externalUrl;
}

public class ReaderServerApiGetChangedBooksReturnValue
{
    public List<string> bookIds;
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetBookDetailsReturnValue
{
    public List<ReaderServerApiGetBookDetailsReturnValueBookDetails> bookDetails;
}

public class ReaderServerApiGetBookDetailsReturnValueBookDetails
{
    public string bookId;
    public string name;
    public string shortDescription;
    public string longDescription;
    public string smallThumbnailUrl;
    public string largeThumbnailUrl;
    public string coverflowImageUrl;
    public List<string> screenshotUrls;
    public DateTime releaseDate;
    public DateTime lastModifiedTime;
    public EnumTypes.AgeCategory? ageCategory;
    public string tags;

    /// <summary>
    /// Both revisions use one type and, as class references, either can be null.
    /// </summary>
    public ReaderServerApiGetBookDetailsReturnValueBookRevisionDetails latestFullRevision;

    public ReaderServerApiGetBookDetailsReturnValueBookRevisionDetails latestSampleRevision;
}

public class ReaderServerApiGetBookDetailsReturnValueBookRevisionDetails
{
    public string revisionId;
    public int revisionNumber;
    public string revisionString;
    public DateTime releaseDate;
    public string releaseNotes;
    public int bookApiVersion;
    /// <summary>
    /// Sizes are int, so they cannot exceed 2,147,483,647.
    /// </summary>
    public int sizeOfZip;
    public int sizeOfInstalledZip;

    public EnumTypes.BookVariantDeviceCategory bookVariantDeviceCategory;

    public EnumTypes.BookVariantPlatform bookVariantPlatform;
    public string bookVariantBookEngine;
}

public class ReaderServerApiGetChangedUserPurchasesReturnValue
{
    public List<string> purchaseIds;
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetUserPurchaseDetailsReturnValue
{
    public List<ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail> purchaseDetails;
}

public class ReaderServerApiGetUserPurchaseDetailsReturnValuePurchaseDetail
{
    public string purchaseId;
    public string productId;

    public EnumTypes.PurchaseState state;

    public EnumTypes.PurchaseType type;
    public DateTime effectiveTransactionTimestamp;
    public DateTime lastModifiedTime;

    /// <summary>
    /// Nullable, so "no error" is null instead of having to be a member of PurchaseError.
    /// </summary>
    public EnumTypes.PurchaseError? errorCode;
    public string errorMessage;
}

public class ReaderServerApiGetChangedUserOwnershipRecordsReturnValue
{
    public List<string> ownershipIds;
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetUserOwnershipRecordDetailsReturnValue
{
    public List<ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail> ownershipDetails;
}

public class ReaderServerApiGetUserOwnershipRecordDetailsReturnValueOwnershipRecordDetail
{
    public string ownershipId;

    public EnumTypes.OwnershipType ownershipType;
    public DateTime lastModifiedTime;

    public string bookId;
    public string purchaseId;
    public string bookListId;
    public string lastPurchaseId;
    /// <summary>
    /// Nullable; the other DateTime in this type is not.
    /// </summary>
    public DateTime? lastExpirationTime;
}

public class ReaderServerApiGetChangedBookListsReturnValue
{
    public List<string> bookListIds;
    public DateTime? lastModifiedTime;
}

public class ReaderServerApiGetBookListDetailsReturnValue
{
    public List<ReaderServerApiGetBookListDetailsReturnValueBookListDetail> bookListDetails;
}

public class ReaderServerApiGetBookListDetailsReturnValueBookListDetail
{
    public string bookListId;
    public List<string> bookIds;
    public string name;
    public string shortDescription;
    public string longDescription;
    public string smallThumbnailUrl;
    public string largeThumbnailUrl;
    public string coverflowImageUrl;
    public List<string> screenshotUrls;
    public DateTime releaseDate;
    public DateTime lastModifiedTime;
    public EnumTypes.AgeCategory? ageCategory;
}

public class ReaderServerApiInitiateFreePurchaseReturnValue
{
    public string purchaseId;
}

public class ReaderServerApiInitiateAmazonFpsPurchaseReturnValue
{
    public string purchaseId;

    public string returnUrl;
}

/// <summary>
/// Has no fields: an instance records only that the call returned.
/// </summary>
public class ReaderServerApiCancelPendingFpsPurchaseReturnValue
{
}

public class ReaderServerApiInitiateGooglePlayStorePurchaseReturnValue
{
    public string purchaseId;

    public string purchaseDeveloperPayload;
}

public class ReaderServerApiCancelGooglePlayStorePurchaseReturnValue
{
}

public class ReaderServerApiVerifyGooglePlayStorePurchaseReturnValue
{
}

public class ReaderServerApiRetryGooglePlayStorePurchaseVerificationReturnValue
{
}

public class ReaderServerApiCancelGooglePlayStoreSubscriptionReturnValue
{
}

public class ReaderServerApiRequestBookDataDownloadReturnValue
{
    public string bookDataUrl;
}

public class ReaderServerApiGetUserCreditBalanceReturnValue
{
    public int creditBalance;
}

/// <summary>
/// Same two strings as the anonymous-account result; it is still a distinct type, so one cannot be
/// passed where the other is expected.
/// </summary>
public class ReaderServerApiUpgradeAnonToLoginUserReturnValue
{
    public string sessionId;
    public string userUuid;
}

public class ReaderServerApiAuthenticateWithEmailReturnValue
{
    public string sessionId;
    public string userUuid;
}

public class ReaderServerApiChangeUserPasswordReturnValue
{
    public string sessionId;
    public string userUuid;
}

public class ReaderServerApiResetUserPasswordReturnValue
{
}

public class ReaderServerApiUploadBookReadStatisticsReturnValue
{
}

public class ReaderServerApiApplyPromoCodeReturnValue
{
    /// <summary>
    /// Carries only the purchase id, as the free purchase result does.
    /// </summary>
    public string purchaseId;
}
