/*
 * A generic delegate that converts a TJson input into a TValue.
 */
namespace Calmenia.BookEngine.LittleMermaid.LitJson {
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
