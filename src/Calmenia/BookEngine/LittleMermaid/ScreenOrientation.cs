/*
 * Landscape is 0 and the default; portrait is 1.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
	public enum ScreenOrientation{
		landscape,
		portrait
	}
}
