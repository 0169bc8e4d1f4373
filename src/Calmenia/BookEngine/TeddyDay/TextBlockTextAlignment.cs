/*
 * Alignments left 0, center 1 and right 2, so left is the default.
 */
namespace Calmenia.BookEngine.TeddyDay
{
    public enum TextBlockTextAlignment
    {
        left,
	center,
	right
    }
}
