/*
 * Separate down and up callbacks, each passing the AUButton that was pressed or released.
 */
namespace Calmenia.BookEngine.CrazyHairDay {
	public interface AUButtonListener {
		void OnButtonDown(AUButton button);
		void OnButtonUp(AUButton button);
	}
}
