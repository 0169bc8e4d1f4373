/*
 * A generic export delegate for a T value and a JsonWriter; because it is generic, it can share
 * the name ExporterFunc with the untyped delegate.
 */
namespace Calmenia.BookEngine.ChalkBox.LitJson {
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
