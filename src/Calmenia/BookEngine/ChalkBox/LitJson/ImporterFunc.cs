/*
 * An untyped import delegate that maps one object to another; it is visible only inside its
 * assembly.
 */
namespace Calmenia.BookEngine.ChalkBox.LitJson {
    internal delegate object ImporterFunc (object input);
}
