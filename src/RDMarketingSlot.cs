/*
 * Holds one marketing slot's id, handle, three image URLs, target product id and external URL.
 * setFromReturnValue fills it field for field from a server marketing-slot result, and the copy
 * constructor copies another slot. Both assign the same eight fields. Every field is a string or a
 * DateTime, so a copy shares no mutable state with its source.
 */
using System;

public class RDMarketingSlot
{
	public RDMarketingSlot () {}
	public RDMarketingSlot (RDMarketingSlot marketingSlot)
	{
		marketingSlotId = marketingSlot.marketingSlotId;
		handle = marketingSlot.handle;
		lastModifiedTime = marketingSlot.lastModifiedTime;
		smallImageUrl = marketingSlot.smallImageUrl;
		largeImageUrl = marketingSlot.largeImageUrl;
		upsellImageUrl = marketingSlot.upsellImageUrl;
		productId = marketingSlot.productId;
		externalUrl = marketingSlot.externalUrl;
	}

	public void setFromReturnValue(ReaderServerApiGetMarketingSlotDetailsReturnValueMarketingSlotDetails retVal)
	{
		marketingSlotId = retVal.marketingSlotId;
		handle = retVal.handle;
		lastModifiedTime = retVal.lastModifiedTime;
		smallImageUrl = retVal.smallImageUrl;
		largeImageUrl = retVal.largeImageUrl;
		upsellImageUrl = retVal.upsellImageUrl;
		productId = retVal.productId;
		externalUrl = retVal.externalUrl;
	}

	// Notice data
	public string marketingSlotId;
	public string handle;
	public DateTime lastModifiedTime;
	public string smallImageUrl;
	public string largeImageUrl;
	public string upsellImageUrl;
	public string productId;
	public string externalUrl;
}
