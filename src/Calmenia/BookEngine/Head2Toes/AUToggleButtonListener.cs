/*
 * A single callback that receives the AUToggleButton whose state was toggled.
 */
namespace Calmenia.BookEngine.Head2Toes {
	public interface AUToggleButtonListener{
		void OnButtonToggled(AUToggleButton button);
	}
}
