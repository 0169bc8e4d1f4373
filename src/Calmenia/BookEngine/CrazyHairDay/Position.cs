using System.Globalization;

namespace Calmenia.BookEngine.CrazyHairDay {
	
	/// <summary>
	/// Parses strings like "object(50%, 20%)" or "page(10px, 5px)": the text before '(' is the
	/// coord space, the two comma-separated values inside the parentheses are x and y.
	/// </summary>
	public class Position {
		
		public string coordspase;
		public float x;
		public float y;
		
		public Position (string position){
			//remove extra white spaces
			position = position.Trim ();
			
			//Get coord space
			coordspase = position.Substring (0, position.IndexOf ('(')); 
			
			//Keep only what is between '(' and ')'
			position = position.Substring (position.IndexOf ('(')+1, position.IndexOf (')') - position.IndexOf ('(')-1); 
			
			//Split the value for x and y
			string[] xy_array = position.Split(',');
			
			//Parse x and y and assign to fields
			if(coordspase == "object"){
				// Object space values carry a percent sign, which must go before float.Parse, e.g.
				// "50%" gives 50.
				x = float.Parse(xy_array[0].Replace("%", string.Empty).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse(xy_array[1].Replace("%", string.Empty).Trim(), CultureInfo.InvariantCulture);
			}
			else{
				x = float.Parse(xy_array[0].Replace("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
				y = float.Parse(xy_array[1].Replace("px", string.Empty).Trim(), CultureInfo.InvariantCulture);
			}
		}
	}
}
