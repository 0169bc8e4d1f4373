/*
 * Four finishing actions valued 0 to 3; NONE is 0 and so the default.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public enum ON_FINISH_ACTION
    {
        NONE,
        DISABLE_OBJECT,
        DESTROY_OBJECT,
        RESET_ANIMATION
    }
}
