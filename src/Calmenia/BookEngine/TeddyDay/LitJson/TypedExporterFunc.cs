/*
 * A generic export delegate for a T and a JsonWriter; its arity keeps it apart from the untyped
 * ExporterFunc.
 */
namespace Calmenia.BookEngine.TeddyDay.LitJson {
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
