/*
 * Converts a lowercase language name into a PageManager.LanguageVersion; any other string leaves
 * val at its default zero value.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Born {
public class Language
{
	public PageManager.LanguageVersion val;
	public Language (string language_string)
	{
		if (language_string == "english") {
				val = PageManager.LanguageVersion.ENGLISH;
		} else if (language_string == "chinese") {
				val = PageManager.LanguageVersion.CHINESE;
		} else if (language_string == "german") {
				val = PageManager.LanguageVersion.GERMAN;
		} else if (language_string == "thai") {
				val = PageManager.LanguageVersion.THAI;
		}
	}
	
}
}
