/*
 * One callback that receives the PageManager-nested LanguageVersion value.
 */
namespace Calmenia.BookEngine.TeddyDay
{
    public interface TeddyDayLanguageChangeListener
    {
        void OnLanguageChanged( PageManager.LanguageVersion language );
    }
}
