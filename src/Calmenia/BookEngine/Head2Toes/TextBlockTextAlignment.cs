/*
 * Alignments left 0, center 1 and right 2; left is what an unset field holds.
 */
namespace Calmenia.BookEngine.Head2Toes
{
    public enum TextBlockTextAlignment
    {
        left,
	center,
	right
    }
}
