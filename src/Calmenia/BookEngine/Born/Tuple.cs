/*
 * Pairs two values of any types in public, mutable fields.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    public class Tuple<X, Y>
    {
        public X x;
        public Y y;

        public Tuple(X x, Y y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
