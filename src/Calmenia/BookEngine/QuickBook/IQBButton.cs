/*
 * A click callback that receives the Unity GameObject that was clicked.
 */
using UnityEngine;
namespace Calmenia.BookEngine.QuickBook {
    public interface IQBButton {
        void OnButtonClick(GameObject g);
    }
}
