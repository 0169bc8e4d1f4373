using UnityEngine;

namespace Calmenia.BookEngine.Abc {
    /// <summary>
    /// Builds the sprite layers a scene transition and the scroll bar draw with.
    /// </summary>
    public static class AUInstantiator {

        public static AULayer CreateSpriteLayer() {
            GameObject go = new GameObject();
            go.AddComponent(typeof(AULayer));
            go.AddComponent(typeof(AUSprite));
            go.name = "Sprite";
            return go.GetComponent<AULayer>();
        }
    }
}
