using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// Fits the book to the screen with bars: the main camera keeps the aspect of the book's
	/// expected screen resolution, centred, and the rest of the screen is left as bars.
	/// </summary>
	public static class AUAspectUtility
	{
		public static void SetCamera()
		{
			int[] expected = PageManager.Instance.bookConfig.book.expected_screen_resolution;
			float book_aspect = (float)expected[0] / expected[1];
			float screen_aspect = (float)Screen.width / Screen.height;
			if (screen_aspect > book_aspect) {
				float width = book_aspect / screen_aspect;
				Camera.main.rect = new Rect((1f - width) / 2f, 0f, width, 1f);
			} else {
				float height = screen_aspect / book_aspect;
				Camera.main.rect = new Rect(0f, (1f - height) / 2f, 1f, height);
			}
		}
	}
}
