/*
 * Layer touch callbacks, each receiving the AULayer and the AUTouchEvent; began, moved and ended
 * return a bool, while canceled is void and returns nothing.
 */
namespace Calmenia.BookEngine.TeddyNight {
    public interface AUTouchListener {
        bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt);
        bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt);
        bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt);
        void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt);
    }
}
