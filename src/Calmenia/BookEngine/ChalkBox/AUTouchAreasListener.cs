/*
 * Two callbacks that name the touched area by string, each with its AUTouchEvent.
 */
namespace Calmenia.BookEngine.ChalkBox{
	public interface AUTouchAreasListener{
		void OnAreaTouchBegan(string areaName, AUTouchEvent evt);
		void OnAreaTouchEnded(string areaName, AUTouchEvent evt);
	}
}
