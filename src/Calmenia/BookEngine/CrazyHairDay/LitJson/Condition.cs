/*
 * Five states with implicit values from declaration order; InArray is 0 and Value is 4.
 */
namespace Calmenia.BookEngine.CrazyHairDay.LitJson {
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
