/*
 * Two action kinds, ANIM_SEQUENCE at 0 as the default and BREAK at 1; the trailing comma is legal.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum ACTION_TYPE
    {
        ANIM_SEQUENCE,
        BREAK,
    }
}
