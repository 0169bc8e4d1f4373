/*
 * Area touch callbacks that give the area's name as a string plus the AUTouchEvent.
 */
namespace Calmenia.BookEngine.CrazyHairDay{
	public interface AUTouchAreasListener{
		void OnAreaTouchBegan(string areaName, AUTouchEvent evt);
		void OnAreaTouchEnded(string areaName, AUTouchEvent evt);
	}
}
