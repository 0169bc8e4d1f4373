/*
 * Born-namespace screen fitting and orientation enums; landscape is the zero default.
 */
namespace Calmenia.BookEngine.Born
{
	public enum ScreenFittingMethod
	{
		fit_with_bars
	}

	public enum ScreenOrientation
	{
		landscape,
		portrait
	}
}
