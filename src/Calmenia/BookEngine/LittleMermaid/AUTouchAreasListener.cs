/*
 * Area touch callbacks that name the area by string and pass the AUTouchEvent.
 */
namespace Calmenia.BookEngine.LittleMermaid{
	public interface AUTouchAreasListener{
		void OnAreaTouchBegan(string areaName, AUTouchEvent evt);
		void OnAreaTouchEnded(string areaName, AUTouchEvent evt);
	}
}
