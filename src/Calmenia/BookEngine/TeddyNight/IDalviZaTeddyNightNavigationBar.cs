/*
 * A single parameterless callback for a page-turn request.
 */
namespace Calmenia.BookEngine.TeddyNight {
    public interface IDalviZaTeddyNightNavigationBar {
        void OnPageTurnRequest();
    }
}
