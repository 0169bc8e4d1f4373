/*
 * An internal delegate that turns one object into another.
 */
namespace Calmenia.BookEngine.TeddyDay.LitJson {
    internal delegate object ImporterFunc (object input);
}
