/*
 * Transition callbacks; only the prepared step receives the target page index.
 */
namespace Calmenia.BookEngine.Born
{
	public interface BrimeNiaPageTransitionListener
	{
		void transitionPrepared (int targetIdx);

		void transitionStarted ();
	}
}
