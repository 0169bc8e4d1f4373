/// <summary>
/// Operation kinds, PROCESSING or CANCELING; PROCESSING is the zero default.
/// </summary>
public enum PurchaseExceptionOperationType
{
	PROCESSING,
	CANCELING
}
