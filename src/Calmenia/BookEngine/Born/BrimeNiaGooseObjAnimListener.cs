/*
 * Start and stop notifications for talking, passed without any arguments.
 */
namespace Calmenia.BookEngine.Born
{
	public interface BrimeNiaGooseObjAnimListener
	{
		void OnTalkingStarted ();

		void OnTalkingStopped ();
	}
}
