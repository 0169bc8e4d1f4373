/*
 * Press and release callbacks, each receiving the AUButton that was touched.
 */
namespace Calmenia.BookEngine.Born
{
	public interface AUButtonListener
	{
		void OnButtonDown (AUButton button);
		void OnButtonUp (AUButton button);
	}
}
