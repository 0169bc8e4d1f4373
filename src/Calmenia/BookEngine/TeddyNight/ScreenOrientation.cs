/*
 * Two orientations, with landscape at 0 as the default and portrait at 1.
 */
namespace Calmenia.BookEngine.TeddyNight
{
    public enum ScreenOrientation{
        landscape,
        portrait
    }
}
