using UnityEngine;

namespace Calmenia.BookEngine.Abc {
    /// <summary>
    /// Edit-mode asset lookups for AUSprite. Material assets are found through the editor's asset
    /// database, which exists only inside the editor, so outside it no material is found and the
    /// sprite makes its own.
    /// </summary>
    public static class EditModeUtility {

        public static Material GetMaterialOfImage(string imageName) {
            if (Application.isPlaying) {
                Debug.LogError("Should not call GetMaterialOfImage at runtime");
            }
            return null;
        }
    }
}
