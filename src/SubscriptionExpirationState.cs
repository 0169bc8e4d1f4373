/// <summary>
/// Subscription expiry states; unset fields read NOT_EXPIRED, value zero.
/// </summary>
public enum SubscriptionExpirationState
{
	NOT_EXPIRED,
	EXPIRING,
	EXPIRED
}
