/*
 * Converts an exact, case-sensitive alignment name to Unity's TextAlignment. Unmatched strings
 * leave val at the enum default, Left.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class TextAlignmentValue {
		public TextAlignment val;
		public TextAlignmentValue(String alignment_string){
			if (alignment_string == "Left") {
				val = TextAlignment.Left;
				return;
			}
			if (alignment_string == "Center") {
				val = TextAlignment.Center;
				return;
			}
			if (alignment_string == "Right") {
				val = TextAlignment.Right;
				return;
			}
		}
	}
	
}
