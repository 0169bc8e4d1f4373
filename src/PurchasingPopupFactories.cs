/// <summary>
/// Groups five purchasing-related popup factories into one object so they can be passed around
/// together; each is set once by the constructor and exposed through a property whose setter is
/// private.
/// </summary>
public class PurchasingPopupFactories
{
	public PurchasingPopupFactories (
		IMessagePopupFactory messagePopupFactory,
		IYesNoConfirmationPopupFactory yesNoConfirmationPopupFactory,
		IIndeterminateProgressPopupFactory indeterminateProgressPopupFactory,
		IPurchaseConfirmationPopupFactory purchaseConfirmationPopupFactory,
		ISubscriptionExpirationPopupFactory subscriptionExpirationPopupFactory
	)
	{
		// No null checks are made, so a null argument stays null in the matching property.
		MessagePopupFactory = messagePopupFactory;
		YesNoConfirmationPopupFactory = yesNoConfirmationPopupFactory;
		IndeterminateProgressPopupFactory = indeterminateProgressPopupFactory;
		PurchaseConfirmationPopupFactory = purchaseConfirmationPopupFactory;
		SubscriptionExpirationPopupFactory = subscriptionExpirationPopupFactory;
	}
	
	public IMessagePopupFactory MessagePopupFactory { get; private set; }
	public IYesNoConfirmationPopupFactory YesNoConfirmationPopupFactory { get; private set; }
	public IIndeterminateProgressPopupFactory IndeterminateProgressPopupFactory { get; private set;}
	public IPurchaseConfirmationPopupFactory PurchaseConfirmationPopupFactory { get; private set;}
	public ISubscriptionExpirationPopupFactory SubscriptionExpirationPopupFactory { get; private set;}
}
