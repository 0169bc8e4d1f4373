/// <summary>
/// Popup exit modes; DISMISSED is zero and therefore the default.
/// </summary>
public enum SubscriptionExpirationPopupExitMode
{
	DISMISSED,
	DISMISSED_DUE_TO_USER_CHANGE,
	LEFT_APPLICATION
}
