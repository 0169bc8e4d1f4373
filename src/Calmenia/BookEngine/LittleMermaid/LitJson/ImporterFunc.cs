/*
 * An internal delegate that maps one object input to another object.
 */
namespace Calmenia.BookEngine.LittleMermaid.LitJson {
    internal delegate object ImporterFunc (object input);
}
