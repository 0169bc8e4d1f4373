/*
 * Trims a size string, keeps the text between its first '(' and ')', and removes every "px".
 */
namespace Calmenia.BookEngine.CrazyHairDay {

	public class Size {
		
		public string size;
		
		public Size (string size_string){
			
			//remove extra white spaces
			size = size_string.Trim (); 
			
			//remove before '('
			size = size.Substring (size.IndexOf ('(')+1, size.IndexOf (')')-size.IndexOf ('(')-1);
			
			size = size.Replace ("px", string.Empty);
		}
	}
}
