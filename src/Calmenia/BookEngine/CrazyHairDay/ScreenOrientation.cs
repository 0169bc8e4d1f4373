/*
 * Landscape is 0 and portrait is 1, so landscape is the default value.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
	public enum ScreenOrientation{
		landscape,
		portrait
	}
}
