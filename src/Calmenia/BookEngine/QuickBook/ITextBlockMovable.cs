/*
 * Two callbacks that pass a text block's Unity GameObject, one when it is selected and one while
 * it is dragged.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
    public interface ITextBlockMovable {
        void OnTextBlockSelected(GameObject SelectedTextGameObject);
        void OnTextBlockIsDragged(GameObject DraggedTextGameObject);

    }
}
