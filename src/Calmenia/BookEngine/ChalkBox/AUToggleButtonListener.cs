/*
 * A single callback that receives the AUToggleButton whose state was toggled.
 */
namespace Calmenia.BookEngine.ChalkBox{
	public interface AUToggleButtonListener{
		void OnButtonToggled(AUToggleButton button);
	}
}
