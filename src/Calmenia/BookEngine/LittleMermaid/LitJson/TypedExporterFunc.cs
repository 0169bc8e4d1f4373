/*
 * A generic export delegate for a T value and a JsonWriter, distinct from the untyped ExporterFunc
 * by arity.
 */
namespace Calmenia.BookEngine.LittleMermaid.LitJson {
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
