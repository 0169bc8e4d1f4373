/*
 * Down and up callbacks, each handed the AUButton involved.
 */
namespace Calmenia.BookEngine.LittleMermaid {
	public interface AUButtonListener {
		void OnButtonDown(AUButton button);
		void OnButtonUp(AUButton button);
	}
}
