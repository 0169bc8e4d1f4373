/*
 * Fourteen selection modes valued in declaration order: ALL_LETTERS at 0 is the default, CUSTOM is
 * 7, NTH_WORD is 10 and NTH_LINE is 13.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum LETTERS_TO_ANIMATE
    {
        ALL_LETTERS,
        FIRST_LETTER,
        FIRST_LETTER_WORDS,
        FIRST_LETTER_LINES,
        LAST_LETTER,
        LAST_LETTER_WORDS,
        LAST_LETTER_LINES,
        CUSTOM,
	FIRST_WORD,
	LAST_WORD,
	NTH_WORD,
	FIRST_LINE,
	LAST_LINE,
	NTH_LINE
    }
}
