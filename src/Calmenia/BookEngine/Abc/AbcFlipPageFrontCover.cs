/*
 * On Start, swaps this mesh's material shader for a named diffuse shader.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
    public class AbcFlipPageFrontCover : MonoBehaviour
    {
        void Start()
        {
            GetComponent<MeshRenderer>().material.shader = Shader.Find("DalviZaAbc/Diffuse");
        }
    }
}
