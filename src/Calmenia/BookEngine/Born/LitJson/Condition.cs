/*
 * Internal condition tags for LitJson; InArray is zero and the default.
 */
namespace Calmenia.BookEngine.Born.LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
