/*
 * An untyped export delegate that takes any object and a JsonWriter and returns nothing; it is
 * internal to its assembly.
 */
namespace Calmenia.BookEngine.ChalkBox.LitJson {
    internal delegate void ExporterFunc (object obj,
        JsonWriter writer);
}
