using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
    /// <summary>
    /// The index tells which text block was captured.
    /// </summary>
    public interface ITextBlockManager {
        /// <summary>
        /// Have we captured something...
        /// </summary>
        void OnTextBlockCaptured(string text, int index );
    }

}
