/*
 * Press and release callbacks, each given the AUButton concerned.
 */
namespace Calmenia.BookEngine.ChalkBox
{
	public interface AUButtonListener
	{
		void OnButtonDown (AUButton button);
		void OnButtonUp (AUButton button);
	}
}
