/*
 * A parameterless delegate returning an IJsonWrapper, so callers can supply how wrappers are
 * created.
 */
namespace Calmenia.BookEngine.ChalkBox.LitJson {
    public delegate IJsonWrapper WrapperFactory ();
}
