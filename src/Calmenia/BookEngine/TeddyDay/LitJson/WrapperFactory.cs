/*
 * A parameterless delegate that returns an IJsonWrapper, so wrapper creation can be supplied by
 * callers.
 */
namespace Calmenia.BookEngine.TeddyDay.LitJson {
    public delegate IJsonWrapper WrapperFactory ();
}
