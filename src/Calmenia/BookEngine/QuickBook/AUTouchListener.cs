/*
 * Touch callbacks with an AULayer and an AUTouchEvent; began, moved and ended return bool, and
 * canceled returns void.
 */
namespace Calmenia.BookEngine.QuickBook{
	public interface AUTouchListener{
		bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt);
		bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt);
		bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt);
		void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt);
	}
}
