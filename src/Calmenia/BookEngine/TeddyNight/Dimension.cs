/*
 * Parses a one-value size such as "object(50%)" into the text before the parenthesis and an
 * integer, here 50. The unit stripped depends on whether that prefix is "object".
 */
using System;

namespace Calmenia.BookEngine.TeddyNight
{
	public class Dimension 
	{
		public string coordspase;
		public int size;
		
		public Dimension( string position )
		{
			position = position.Trim();
			// Throws if the string has no '(' or ')'.
			coordspase = position.Substring(0, position.IndexOf('('));
			position = position.Substring(position.IndexOf('(') + 1, position.IndexOf(')') - position.IndexOf('(') - 1);
			
			if(coordspase == "object")
				size = int.Parse(position.Replace( "%", String.Empty ).Trim());			
			else
				size = int.Parse(position.Replace( "px", String.Empty ).Trim());
		}	
	}
}
