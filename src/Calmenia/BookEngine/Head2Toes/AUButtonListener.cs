/*
 * Separate down and up callbacks, each given the AUButton that changed.
 */
namespace Calmenia.BookEngine.Head2Toes {
	public interface AUButtonListener {
		void OnButtonDown(AUButton button);
		void OnButtonUp(AUButton button);
	}
}
