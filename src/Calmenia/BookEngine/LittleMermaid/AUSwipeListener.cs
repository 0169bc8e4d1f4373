/*
 * Four parameterless callbacks, one for each swipe direction: right, left, down and up.
 */
namespace Calmenia.BookEngine.LittleMermaid {
	public interface AUSwipeListener {
		void OnRightSwipe();
		void OnLeftSwipe();
		void OnDownSwipe();
		void OnUpSwipe();
	}
}
