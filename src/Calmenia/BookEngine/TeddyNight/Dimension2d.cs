/*
 * Parses a two-value integer size such as "object(10%, 20%)" into its prefix and x 10, y 20. Any
 * prefix other than "object" strips px instead of %.
 */
using System;

namespace Calmenia.BookEngine.TeddyNight
{
	public class Dimension2d 
	{
		public string coordspase;
		public int x;
		public int y;
		
		public Dimension2d( string position )
		{
			position = position.Trim();
			coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			// Needs at least two comma-separated values; extra ones are ignored.
			string[] sizeStr = position.Split(',');
			
			if(coordspase == "object")
			{
				x = int.Parse(sizeStr[0].Replace( "%", String.Empty ).Trim());
				y = int.Parse(sizeStr[1].Replace( "%", String.Empty ).Trim());
			}
			else
			{
				x = int.Parse(sizeStr[0].Replace( "px", String.Empty ).Trim());
				y = int.Parse(sizeStr[1].Replace( "px", String.Empty ).Trim());
			}
		}	
	}
}
