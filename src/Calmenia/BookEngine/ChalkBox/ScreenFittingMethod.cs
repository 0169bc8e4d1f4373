/*
 * Holds only one option, fit_with_bars, so its value 0 is also the enum's default.
 */
namespace Calmenia.BookEngine.ChalkBox{
	public enum ScreenFittingMethod {
		fit_with_bars
	}
}
