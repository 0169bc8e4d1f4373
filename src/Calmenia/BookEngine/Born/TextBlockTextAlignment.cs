/*
 * Text alignment choices; an unset field holds left, value zero.
 */
namespace Calmenia.BookEngine.Born
{
	public enum TextBlockTextAlignment
	{
		left,
		center,
		right
	}
}
