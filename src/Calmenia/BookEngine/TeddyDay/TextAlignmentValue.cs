/*
 * Maps the exact strings "Left", "Center" and "Right" to Unity's TextAlignment in val; any other
 * string leaves val at its default, TextAlignment.Left.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class TextAlignmentValue
	{
		public TextAlignment val;
		public TextAlignmentValue(string alignment_string) {
			if( alignment_string == "Left") {
				val = TextAlignment.Left;
			}
			else if( alignment_string == "Center") {
				val = TextAlignment.Center;
			}
			else if( alignment_string == "Right") {
				val = TextAlignment.Right;
			}
		}
	}
}
