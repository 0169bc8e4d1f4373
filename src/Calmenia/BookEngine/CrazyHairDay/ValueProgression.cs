/*
 * Three modes, Constant 0 as the default, Random 1 and Eased 2.
 */
using System;

namespace Calmenia.BookEngine.CrazyHairDay {
    public enum ValueProgression {
        Constant,
	Random,
        Eased
    }
}
