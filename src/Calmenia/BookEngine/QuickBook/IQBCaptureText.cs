/*
 * One callback that receives the finished input as a string.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface IQBCaptureText {
        void OnInputDone(string input);
    }
}
