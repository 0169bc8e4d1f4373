/*
 * Two text-input callbacks, one for finished input and one for updates, each given the string.
 */
namespace Calmenia.BookEngine.CrazyHairDay
{
    public interface ICHDCaptureText
    {
        void OnInputDone(string input); 
        void OnInputUpdated(string input);
    }
}
