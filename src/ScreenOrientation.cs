/// <summary>
/// Global orientation enum; landscape is zero and therefore the default.
/// </summary>
public enum ScreenOrientation
{
	landscape,
	portrait
}
