/*
 * Holds one pair of values of any two types in public, mutable fields x and y.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    /// <summary>
    /// Tuple.
    /// </summary>
    public class Tuple<X, Y> {
        public X x;
        public Y y;

        public Tuple(X x, Y y) {
            this.x = x;
            this.y = y;
        }
    }
}
