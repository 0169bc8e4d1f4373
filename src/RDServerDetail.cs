/// <summary>
/// Plain record of one server setup: its name, display name, host, analytics project id and write
/// key, three mobile app tracking ids, and a production flag. The full constructor assigns each
/// parameter to the field of the same name. The empty constructor leaves every string null and
/// isProdServer false.
/// </summary>
public class RDServerDetail
{
	public RDServerDetail () {}
	public RDServerDetail (string name, string displayName, string serverHost, string analyticsProjectId, string analyticsWriteKey, 
		string hasOffersMobileAppTrackingAdvertiserId, string hasOffersMobileAppTrackingConversionKey, string hasOffersMobileAppTrackingAppId, bool isProdServer)
	{
		this.name = name;
		this.displayName = displayName;
		this.serverHost = serverHost;
		this.analyticsProjectId = analyticsProjectId;
		this.analyticsWriteKey = analyticsWriteKey;
		this.hasOffersMobileAppTrackingAdvertiserId = hasOffersMobileAppTrackingAdvertiserId;
		this.hasOffersMobileAppTrackingConversionKey = hasOffersMobileAppTrackingConversionKey;
		this.hasOffersMobileAppTrackingAppId = hasOffersMobileAppTrackingAppId;
		this.isProdServer = isProdServer;
	}

	public string name;
	public string displayName;
	public string serverHost;
	public string analyticsProjectId;
	public string analyticsWriteKey;
	public string hasOffersMobileAppTrackingAdvertiserId;
	public string hasOffersMobileAppTrackingConversionKey;
	public string hasOffersMobileAppTrackingAppId;
	public bool isProdServer;
}
