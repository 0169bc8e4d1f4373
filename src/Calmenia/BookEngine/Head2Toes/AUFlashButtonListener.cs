/*
 * Paired callbacks for flashing that begins and flashing that ends, each passing the
 * AUFlashButton.
 */
namespace Calmenia.BookEngine.Head2Toes {
	public interface AUFlashButtonListener{
		void OnFlashingBegan(AUFlashButton button);
		void OnFlashingEnded(AUFlashButton button);
	}
}
