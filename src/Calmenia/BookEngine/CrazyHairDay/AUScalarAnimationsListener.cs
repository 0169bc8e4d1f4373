/*
 * Declares five parameterless void callbacks for animation start, stop, pause, resume and update.
 */
namespace Calmenia.BookEngine.CrazyHairDay{
	public interface AUScalarAnimationsListener{
		void OnAnimationStarted();
		void OnAnimationStopped();
		void OnAnimationPaused();
		void OnAnimationResumed();
		void OnAnimationUpdated();
	}
}
