/*
 * One callback that receives a HintType, nested in HintManager, for the hint that exited.
 */
namespace Calmenia.BookEngine.QuickBook {
    public interface IHintManager {
        void OnHintExit(HintManager.HintType t);
    }
}
