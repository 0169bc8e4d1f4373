/*
 * Horizontal alignments with implicit values left 0, center 1 and right 2, so left is the default.
 */
namespace Calmenia.BookEngine.ChalkBox
{
    public enum TextBlockTextAlignment
    {
        left,
	center,
	right
    }
}
