/*
 * Holds one store product: catalogue details, per-store product codes, the book or book list it
 * points to, subscription length, price, and reading and interactivity levels taken from its tags.
 * setFromReturnValue fills it from a server product result and also sets productAvailable by
 * checking the result's distribution channels against the app's own channel. The copy constructor
 * copies the stored fields and gives the copy its own screenshot array. Neither path assigns
 * purchaseState or activePurchaseId, so those keep their defaults until other code sets them.
 */
using System;
using System.Linq;

public class RDProduct
{
	public RDProduct () {}
	public RDProduct (RDProduct product)
	{
		productId = product.productId;
		productType = product.productType;
		name = product.name;
		shortDescription = product.shortDescription;
		longDescription = product.longDescription;
		smallThumbnailUrl = product.smallThumbnailUrl;
		largeThumbnailUrl = product.largeThumbnailUrl;
		coverflowImageUrl = product.coverflowImageUrl;

		// The source must have a non-null screenshot array.
		screenshotUrls = new string[product.screenshotUrls.Length];
		Array.Copy(product.screenshotUrls, screenshotUrls, product.screenshotUrls.Length);

		releaseDate = product.releaseDate;
		lastModifiedTime = product.lastModifiedTime;
		appleAppStoreProductCode = product.appleAppStoreProductCode;
		googlePlayStoreProductCode = product.googlePlayStoreProductCode;
		amazonAppstoreProductCode = product.amazonAppstoreProductCode;

		bookListId = product.bookListId;
		bookId = product.bookId;

		ageCategory = product.ageCategory;
		durationOfSubscriptionPeriod = product.durationOfSubscriptionPeriod;
		isFpsProduct = product.isFpsProduct;
		price = product.price;
		productAvailable = product.productAvailable;
		readingLevel = product.readingLevel;
		interactivityLevel = product.interactivityLevel;
		tags = product.tags;
	}

	public void setFromReturnValue(ReaderServerApiGetProductDetailsReturnValueProductDetails retVal)
	{
		productId = retVal.productId;
		productType = retVal.productType;
		name = retVal.name;
		shortDescription = retVal.shortDescription;
		longDescription = retVal.longDescription;
		smallThumbnailUrl = retVal.smallThumbnailUrl;
		largeThumbnailUrl = retVal.largeThumbnailUrl;
		coverflowImageUrl = retVal.coverflowImageUrl;
		screenshotUrls = retVal.screenshotUrls.ToArray();
		releaseDate = retVal.releaseDate;
		lastModifiedTime = retVal.lastModifiedTime;
		appleAppStoreProductCode = retVal.appleAppStoreProductCode;
		googlePlayStoreProductCode = retVal.googlePlayStoreProductCode;
		amazonAppstoreProductCode = retVal.amazonAppstoreProductCode;

		// The product is available when the channel list holds "ALL" or the app's own channel. For
		// an app on channel A, the lists [A] and [ALL] give true, while [B] and an empty list give
		// false.
		string appDistributionChannel = DistributionChannelUtils.GetAppDistributionChannel();
		string[] availableDistributionChannels = retVal.availableDistributionChannels.ToArray();
		// Setting false first means a refresh whose list no longer matches clears an earlier true.
		productAvailable = false;
		if (availableDistributionChannels != null)
		{
			if (availableDistributionChannels.Contains("ALL"))
			{
				productAvailable = true;
			}
			if (availableDistributionChannels.Contains(appDistributionChannel))
			{
				productAvailable = true;
			}
		}
		bookListId = retVal.bookListId;
		bookId = retVal.bookId;

		ageCategory = retVal.ageCategory;
		durationOfSubscriptionPeriod = retVal.durationOfSubscriptionPeriod;
		isFpsProduct = retVal.isFpsProduct;
		price = retVal.price;

		// Null tags give READING_LEVEL_NONE and INTERACTIVITY_LEVEL_NONE.
		readingLevel = ReadingLevelHelper.getReadingLevelFromTags(retVal.tags);
		interactivityLevel = InteractivityLevelHelper.getInteractivityLevelFromTags(retVal.tags);
		tags = retVal.tags;
	}

	// Notice data
	public string productId;
	public EnumTypes.ProductType productType;
	public string name;
	public string shortDescription;
	public string longDescription;
	public string smallThumbnailUrl;
	public string largeThumbnailUrl;
	public string coverflowImageUrl;
	public string[] screenshotUrls;
	public DateTime releaseDate;
	public DateTime lastModifiedTime;

	public ProductPurchaseState purchaseState;
	public string activePurchaseId;

	// Additional implementation specific data
	public bool? productAvailable;
	public string appleAppStoreProductCode;
	public string googlePlayStoreProductCode;
	public string amazonAppstoreProductCode;

	public string bookListId;
	public string bookId;

	public EnumTypes.AgeCategory? ageCategory;
	public int? durationOfSubscriptionPeriod;
	public bool? isFpsProduct;
	public decimal? price;
	public ReadingLevel? readingLevel;
	public InteractivityLevel? interactivityLevel;
	public string tags;	
}
