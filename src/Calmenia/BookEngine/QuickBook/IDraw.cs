/*
 * Two parameterless callbacks, one for a total reset and one for a finished hot-spot drawing.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface IDraw {
        void OnTotalReset();
        void OnHotSpotDrawingDone();
    }
}
