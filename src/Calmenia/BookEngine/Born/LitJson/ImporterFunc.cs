/*
 * Untyped internal and typed public delegates converting an input into a value.
 */
namespace Calmenia.BookEngine.Born.LitJson
{
	internal delegate object ImporterFunc (object input);
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
