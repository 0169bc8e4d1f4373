/*
 * Maps the nine case-sensitive TextAnchor member names to the matching Unity TextAnchor in val;
 * any unmatched string leaves val at its default, UpperLeft.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
	public class TextAnchorValue
	{	
		public TextAnchor val;
		public TextAnchorValue(string anchor_string) {
			// Strings must match the enum names exactly: "MiddleCenter" yields
			// TextAnchor.MiddleCenter, while "middle_center" falls through to UpperLeft.
			if( anchor_string == "UpperLeft") {
				val = TextAnchor.UpperLeft;
			}
			else if( anchor_string == "UpperCenter") {
				val = TextAnchor.UpperCenter;
			}
			else if( anchor_string == "UpperRight") {
				val = TextAnchor.UpperRight;
			}
			else if( anchor_string == "MiddleLeft") {
				val = TextAnchor.MiddleLeft;
			}
			else if( anchor_string == "MiddleCenter") {
				val = TextAnchor.MiddleCenter;
			}
			else if( anchor_string == "MiddleRight") {
				val = TextAnchor.MiddleRight;
			}
			else if( anchor_string == "LowerLeft") {
				val = TextAnchor.LowerLeft;
			}
			else if( anchor_string == "LowerCenter") {
				val = TextAnchor.LowerCenter;
			}
			else if( anchor_string == "LowerRight") {
				val = TextAnchor.LowerRight;
			}
		}
	}
}
