/*
 * A generic converter from a TJson input to a TValue result, the typed form of ImporterFunc.
 */
namespace Calmenia.BookEngine.ChalkBox.LitJson {
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
