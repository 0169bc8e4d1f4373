/*
 * Callback receiving the ToggleRotateButton whose state was just toggled.
 */
namespace Calmenia.BookEngine.Born
{
	public interface ToggleRotateButtonListener
	{
		void OnRotateButtonToggled (ToggleRotateButton button);
	}
}
