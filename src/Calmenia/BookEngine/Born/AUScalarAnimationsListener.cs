/*
 * Parameterless animation lifecycle callbacks; the sender is not passed, so implementers track it.
 */
namespace Calmenia.BookEngine.Born
{
    public interface AUScalarAnimationsListener
    {
		void OnAnimationStarted();
        void OnAnimationStopped();
		void OnAnimationPaused();
		void OnAnimationResumed();
        void OnAnimationUpdated();
    }

}
