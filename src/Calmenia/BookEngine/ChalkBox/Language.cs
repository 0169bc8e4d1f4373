/*
 * Maps "english", "chinese", "german" or "thai" to PageManager.LanguageVersion. Matching is exact
 * and case-sensitive; any other string leaves val at the enum's default.
 */
namespace Calmenia.BookEngine.ChalkBox
{
	public class Language
	{
		public PageManager.LanguageVersion val;

		public Language (string language_string)
		{
			if (language_string == "english")
			{
				val = PageManager.LanguageVersion.ENGLISH;
			}
			else if (language_string == "chinese")
			{
				val = PageManager.LanguageVersion.CHINESE;
			}
			else if (language_string == "german")
			{
				val = PageManager.LanguageVersion.GERMAN;
			}
			else if (language_string == "thai")
			{
				val = PageManager.LanguageVersion.THAI;
			}
		}
	}
}
