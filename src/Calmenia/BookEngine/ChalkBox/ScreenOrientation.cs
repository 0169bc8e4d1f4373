/*
 * Two orientations; landscape is 0 and therefore the value of any uninitialized field.
 */
namespace Calmenia.BookEngine.ChalkBox
{
	public enum ScreenOrientation{
		landscape,
		portrait
	}
}
