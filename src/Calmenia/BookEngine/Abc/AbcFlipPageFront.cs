using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
    /// <summary>
    /// Runs in the editor so the front sprite gets a render texture to preview before play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class AbcFlipPageFront : MonoBehaviour
    {
        // exact size doesn't matter in Runtime, however,
        // exact size matters in Editor (for the correct texture)
        private const float PAGE_SIZE_WIDTH = 570;
        private const float PAGE_SIZE_HEIGHT = 570;

        void Awake()
        {
            // At runtime the texture comes from the scene, and LoadRenderTextureCoroutine renders
            // into it.
            if (!Application.isPlaying)
            {
                AULayer frontLayer = GetComponent<AULayer>();
                AUSprite frontSprite = frontLayer.GetComponent<AUSprite>();
                if (!frontSprite.texture)
                { // if it's not initialized, initialize the temporary render texture
                    // 570 by 570 with a 24-bit depth buffer; the snapshot camera's aspect follows
                    // the book layer, not this size.
                    frontSprite.texture = new RenderTexture((int)PAGE_SIZE_WIDTH,
                                                            (int)PAGE_SIZE_HEIGHT,
                                                             24);
                    GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("DalviZaAbc/Diffuse");
                }
            }
        }
    }
}
