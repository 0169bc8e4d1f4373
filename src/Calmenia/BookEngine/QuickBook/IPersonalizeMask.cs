/*
 * A single parameterless callback that signals personalization is done.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface IPersonalizeMask {
        void OnPersonalizeDone();
    }
}
