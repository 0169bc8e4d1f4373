/*
 * Parses a point such as "object(12.5%, 40%)" into the text before the parenthesis and two floats
 * read with the invariant culture, here x 12.5 and y 40. Only the "object" prefix strips %; any
 * other prefix strips px.
 */
using System;
using System.Globalization;

namespace Calmenia.BookEngine.TeddyNight
{
	public class Position 
	{
		public string coordspase;
		public float x;
		public float y;
		
		public Position( string position )
		{
			position = position.Trim();
			coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			// Needs at least two comma-separated values; extra ones are ignored.
			string[] posStr = position.Split(',');
			
			if(coordspase == "object")
			{
				x = float.Parse(posStr[0].Replace( "%", String.Empty ).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse(posStr[1].Replace( "%", String.Empty ).Trim(), CultureInfo.InvariantCulture);
			}
			else
			{
				x = float.Parse(posStr[0].Replace( "px", String.Empty ).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse(posStr[1].Replace( "px", String.Empty ).Trim(), CultureInfo.InvariantCulture);
			}
		}	
	}
}
