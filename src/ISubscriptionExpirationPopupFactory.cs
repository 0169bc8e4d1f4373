/// <summary>
/// Builds an expiration popup for the given expiring RDProduct subscription.
/// </summary>
public interface ISubscriptionExpirationPopupFactory
{
	ISubscriptionExpirationPopup CreatePopup (CoroutineManager coroutineManager, RDProduct expiringSubscriptionProduct);
}
