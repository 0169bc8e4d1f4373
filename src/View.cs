/// <summary>
/// View choices; STORE is zero, so an unset field holds STORE.
/// </summary>
public enum View
{
	STORE,
	LIBRARY,
	SETTING
}
