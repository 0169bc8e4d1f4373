/*
 * Notified with the new PageManager.LanguageVersion after a language change.
 */
namespace Calmenia.BookEngine.Born
{
	public interface BornLanguageChangeListener
	{
		void OnLanguageChanged (PageManager.LanguageVersion language);
	}
}
