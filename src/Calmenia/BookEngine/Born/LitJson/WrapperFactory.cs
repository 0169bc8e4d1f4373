/*
 * Parameterless delegate that returns an IJsonWrapper instance on each call.
 */
namespace Calmenia.BookEngine.Born.LitJson
{
	public delegate IJsonWrapper WrapperFactory ();
}
