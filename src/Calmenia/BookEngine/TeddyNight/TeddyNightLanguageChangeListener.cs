/*
 * One callback that receives a LanguageVersion, the type nested inside PageManager.
 */
namespace Calmenia.BookEngine.TeddyNight
{
    public interface TeddyNightLanguageChangeListener
    {
        void OnLanguageChanged(PageManager.LanguageVersion language);
    }
}
