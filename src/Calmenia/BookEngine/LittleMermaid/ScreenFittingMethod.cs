/*
 * The single option fit_with_bars has value 0 and is the default.
 */
namespace Calmenia.BookEngine.LittleMermaid{
	public enum ScreenFittingMethod {
		fit_with_bars
	}
}
