using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
    /// <summary>
    /// Receives the layer, so one listener can follow several show/hide layers.
    /// </summary>
    public interface DalviZaHead2ToesShowHideLayerListener
    {
        /// <summary>
        /// Called when the tween and show/hide voice over is complete
        /// </summary>
        void OnLayerShowHideComplete(DalviZaHead2ToesShowHideLayer layer);
    }
}
