/*
 * Parses a point such as "object(25%, 75%)" into a coordinate-space prefix and integer x and y
 * values.
 */
using System;
using UnityEngine;
using Calmenia.BookEngine.TeddyDay;

namespace Calmenia.BookEngine.TeddyDay
{
	public class Dimension2d
	{
		public string coordspase;
		public int x;
		public int y;
		
		public Dimension2d(string position)
		{
			position = position.Trim();
			
			coordspase = position.Substring(0, position.IndexOf('('));
			
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			
			// "object(25%, 75%)" gives x 25 and y 75, while any other prefix strips "px" instead.
			// Fewer than two comma-separated parts, a missing parenthesis or a decimal value
			// throws.
			string[] position_xy = position.Split(',');
			
			if (coordspase == "object")
			{
				x = int.Parse(position_xy[0].Replace("%", string.Empty).Trim());
				y = int.Parse(position_xy[1].Replace("%", string.Empty).Trim());
			}
			else
			{
				x = int.Parse(position_xy[0].Replace("px", string.Empty).Trim());
				y = int.Parse(position_xy[1].Replace("px", string.Empty).Trim());
			}
		}
	}
}
