/*
 * Two loop modes, LOOP at 0 as the default and LOOP_REVERSE at 1.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum LOOP_TYPE
    {
        LOOP,
	LOOP_REVERSE
    }
}
