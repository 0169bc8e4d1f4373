/*
 * One callback that reports loaded audio by its string identifier.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface IQBCaptureAudio {
        void OnAudioLoaded(string identifier);
    }
}
