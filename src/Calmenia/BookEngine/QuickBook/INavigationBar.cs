/*
 * One callback that passes the int index of the selected thumbnail.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface INavigationBar {
        void OnThumbnailSelected(int index);
    }
}
