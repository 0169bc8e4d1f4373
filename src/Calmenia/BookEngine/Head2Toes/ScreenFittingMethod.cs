/*
 * Only fit_with_bars exists, so its value 0 is the enum's default.
 */
namespace Calmenia.BookEngine.Head2Toes{
	public enum ScreenFittingMethod {
		fit_with_bars
	}
}
