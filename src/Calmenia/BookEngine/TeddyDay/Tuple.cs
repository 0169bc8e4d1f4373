/*
 * A mutable generic pair with public fields x and y, both set by the constructor.
 */
using System;

namespace Calmenia.BookEngine.TeddyDay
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
