/*
 * Alignments left, center and right, with implicit values 0, 1 and 2.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum TextBlockTextAlignment
    {
        left,
	center,
	right
    }
}
