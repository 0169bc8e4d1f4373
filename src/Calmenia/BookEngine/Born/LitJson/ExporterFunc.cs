/*
 * Untyped internal and typed public delegates that write a value to a JsonWriter.
 */
namespace Calmenia.BookEngine.Born.LitJson
{
	internal delegate void ExporterFunc (object obj, JsonWriter writer);
	public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
