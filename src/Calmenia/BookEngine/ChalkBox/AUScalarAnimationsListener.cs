/*
 * Declares five parameterless void callbacks for an animation's start, stop, pause, resume and
 * update.
 */
namespace Calmenia.BookEngine.ChalkBox{
	public interface AUScalarAnimationsListener{
		void OnAnimationStarted();
		void OnAnimationStopped();
		void OnAnimationPaused();
		void OnAnimationResumed();
		void OnAnimationUpdated();
	}
}
