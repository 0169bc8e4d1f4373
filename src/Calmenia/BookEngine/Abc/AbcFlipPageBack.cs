/*
 * Replaces this mesh's material shader with a named diffuse shader on Start.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
    public class AbcFlipPageBack : MonoBehaviour
    {
        void Start()
        {
            GetComponent<MeshRenderer>().material.shader = Shader.Find("DalviZaAbc/Diffuse");
        }
    }
}
