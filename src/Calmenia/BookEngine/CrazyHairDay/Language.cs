/*
 * Converts a lowercase language name into a PageManager.LanguageVersion value.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
    public class Language{
        public PageManager.LanguageVersion val;
        public Language(string language_string){

            // The matching is exact and case-sensitive, so "English" matches nothing, and any
            // unmatched string leaves val at the enum's default zero value.
            if(language_string == "english"){
                this.val = PageManager.LanguageVersion.ENGLISH;
            }else if(language_string == "chinese"){
                this.val = PageManager.LanguageVersion.CHINESE;
            }else if(language_string == "german"){
                this.val = PageManager.LanguageVersion.GERMAN;
            }else if (language_string == "thai")
            {
                this.val = PageManager.LanguageVersion.THAI;
            }
        }
    }
}
