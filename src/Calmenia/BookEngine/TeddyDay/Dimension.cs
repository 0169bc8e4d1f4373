/*
 * Parses a size such as "object(50%)" into a coordinate-space prefix and an integer.
 */
using System;
using UnityEngine;
using Calmenia.BookEngine.TeddyDay;

namespace Calmenia.BookEngine.TeddyDay
{
	public class Dimension
	{
		public string coordspase;
		public int size;
		
		public Dimension(string position)
		{
			position = position.Trim();
			
			coordspase = position.Substring(0, position.IndexOf('('));
			
			// Takes the text between the first '(' and the first ')': "object(50%)" gives "50%"
			// and size 50, while other prefixes strip "px" instead. A missing parenthesis or a
			// non-integer value throws.
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			
			if (coordspase == "object")
			{
				size = int.Parse(position.Replace("%", string.Empty).Trim());
			}
			else
			{
				size = int.Parse(position.Replace("px", string.Empty).Trim());
			}
		}
	}
}
