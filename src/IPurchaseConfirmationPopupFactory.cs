/// <summary>
/// Builds purchase confirmation popups from product name, id and price string.
/// </summary>
public interface IPurchaseConfirmationPopupFactory
{
	IPurchaseConfirmationPopup CreatePopup (CoroutineManager coroutineManager, string productName, string productId, string productPriceStr);
}
