/*
 * One callback that receives a LanguageVersion, the type nested inside PageManager.
 */
namespace Calmenia.BookEngine.LittleMermaid
{
    public interface AULanguageChangeListener
    {
        void OnLanguageChanged( PageManager.LanguageVersion language );
    }
}
