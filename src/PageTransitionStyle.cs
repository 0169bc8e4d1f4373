/// <summary>
/// Page transition styles; curl is the only member and the default.
/// </summary>
public enum PageTransitionStyle
{
	curl
}
