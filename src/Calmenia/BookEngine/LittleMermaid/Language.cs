/*
 * Maps a lowercase language name to a PageManager.LanguageVersion value through exact,
 * case-sensitive string comparison.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
    public class Language
    {
        public PageManager.LanguageVersion val;
        /// <summary>
        /// Any other string, including "English" or null, matches no branch and leaves val at the
        /// enum's default zero value.
        /// </summary>
        public Language(string language_string)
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
