/*
 * Parameterless animation lifecycle callbacks; implementers get no reference to the sender.
 */
namespace Calmenia.BookEngine.Abc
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
