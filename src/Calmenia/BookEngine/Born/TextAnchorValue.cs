/*
 * Maps an exact, case-sensitive anchor name to the TextAnchor member with the same spelling.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class TextAnchorValue{
		public TextAnchor val;
		/// <summary>
		/// Only the nine member names are recognised. Anything else, such as "middlecenter",
		/// "Middle Center" or null, leaves val at the enum default, UpperLeft.
		/// </summary>
		public TextAnchorValue(String anchor_string){
			if (anchor_string == "UpperLeft"){
				val = TextAnchor.UpperLeft;
				return;
			}
			if (anchor_string == "UpperCenter"){
				val = TextAnchor.UpperCenter;
				return;
			}
			if (anchor_string == "UpperRight"){
				val = TextAnchor.UpperRight;
				return;
			}
			if (anchor_string == "MiddleLeft"){
				val = TextAnchor.MiddleLeft;
				return;
			}
			if (anchor_string == "MiddleCenter"){
				val = TextAnchor.MiddleCenter;
				return;
			}
			if (anchor_string == "MiddleRight"){
				val = TextAnchor.MiddleRight;
				return;
			}
			if (anchor_string == "LowerLeft"){
				val = TextAnchor.LowerLeft;
				return;
			}
			if (anchor_string == "LowerCenter"){
				val = TextAnchor.LowerCenter;
				return;
			}
			if (anchor_string == "LowerRight"){
				val = TextAnchor.LowerRight;
				return;
			}
		}
	}
	
}
