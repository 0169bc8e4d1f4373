/*
 * Five states valued 0 to 4 in declaration order, from InArray to Value.
 */
namespace Calmenia.BookEngine.TeddyDay.LitJson {
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
