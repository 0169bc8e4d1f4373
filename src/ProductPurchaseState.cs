/// <summary>
/// Purchase states; unset fields read NO_ACTIVE_PURCHASE, value zero.
/// </summary>
public enum ProductPurchaseState
{
	NO_ACTIVE_PURCHASE,
	INITIATING_PURCHASE,
	ACTIVE_PURCHASE,
	CANCELING_PURCHASE
}
