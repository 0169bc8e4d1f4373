/*
 * Granularity options LETTER, WORD and LINE, valued 0 to 2, with LETTER as the default.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum AnimatePerOptions
    {
        LETTER,
	WORD,
	LINE
    }
}
