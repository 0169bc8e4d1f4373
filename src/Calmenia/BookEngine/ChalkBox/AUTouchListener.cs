/*
 * Layer touch callbacks that receive the AULayer and the AUTouchEvent; began, moved and ended
 * return bool, while canceled returns nothing.
 */
namespace Calmenia.BookEngine.ChalkBox{
	public interface AUTouchListener{
		bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt);
		bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt);
		bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt);
		void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt);
	}
}
