/*
 * An internal untyped export delegate that takes an object and a JsonWriter and returns void.
 */
namespace Calmenia.BookEngine.CrazyHairDay.LitJson {
    internal delegate void ExporterFunc (object obj,
        JsonWriter writer);
}
