/*
 * The only option, fit_with_bars, is value 0 and the default.
 */
namespace Calmenia.BookEngine.TeddyDay{
	public enum ScreenFittingMethod {
		fit_with_bars
	}
}
