/*
 * Two axes, HORIZONTAL at 0 as the default and VERTICAL at 1.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum TextDisplayAxis
    {
        HORIZONTAL,
	VERTICAL
    }
}
