/*
 * A parameterless delegate that returns an IJsonWrapper, for callers that supply how wrappers are
 * created.
 */
namespace Calmenia.BookEngine.LittleMermaid.LitJson {
    public delegate IJsonWrapper WrapperFactory ();
}
