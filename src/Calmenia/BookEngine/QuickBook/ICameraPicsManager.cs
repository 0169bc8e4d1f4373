/*
 * Two parameterless callbacks, one for a picture being selected and one for a picture being
 * deselected.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface ICameraPicsManager {
        void OnPictureSelected();
        void OnPictureDeselected();
    }
}
