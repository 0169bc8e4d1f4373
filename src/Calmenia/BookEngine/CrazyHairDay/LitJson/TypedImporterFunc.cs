/*
 * A generic delegate that turns a TJson input into a TValue result.
 */
namespace Calmenia.BookEngine.CrazyHairDay.LitJson {
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
