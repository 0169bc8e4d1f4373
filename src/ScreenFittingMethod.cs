/// <summary>
/// Global screen fitting enum; fit_with_bars is its only member and default.
/// </summary>
public enum ScreenFittingMethod
{
	fit_with_bars
}
