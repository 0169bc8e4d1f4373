/*
 * Landscape is 0 and the default value; portrait is 1.
 */
namespace Calmenia.BookEngine.TeddyDay
{
	public enum ScreenOrientation{
		landscape,
		portrait
	}
}
