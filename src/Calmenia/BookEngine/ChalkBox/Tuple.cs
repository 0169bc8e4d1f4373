/*
 * Mutable pair of two values of any types, both set by the constructor.
 */
using System;

namespace Calmenia.BookEngine.ChalkBox
{
    public class Tuple<X, Y> {
        public X x;
        public Y y;
        
        public Tuple(X x, Y y) {
            this.x = x;
            this.y = y;
        }
    }
}
