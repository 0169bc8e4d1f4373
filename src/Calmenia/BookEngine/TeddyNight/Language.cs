/*
 * Maps the exact names "english", "german" and "thai" to PageManager language values; any other
 * name leaves val at the enum's default.
 */
namespace Calmenia.BookEngine.TeddyNight
{
	public class Language 
	{
		public PageManager.LanguageVersion val;
		
		public Language( string language_string )
		{
			if( language_string == "english" )
				val = PageManager.LanguageVersion.ENGLISH;
			else if( language_string == "german" )
				val = PageManager.LanguageVersion.GERMAN;
			else if( language_string == "thai" )
				val = PageManager.LanguageVersion.THAI;
			
		}
	}
}
