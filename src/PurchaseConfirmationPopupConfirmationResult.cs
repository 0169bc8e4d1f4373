/// <summary>
/// Confirmation outcome; CANCEL_PURCHASE is zero, so it is the default value.
/// </summary>
public enum PurchaseConfirmationPopupConfirmationResult
{
	CANCEL_PURCHASE,
	PERFORM_PURCHASE
}
