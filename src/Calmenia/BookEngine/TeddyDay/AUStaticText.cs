/*
 * Sets this object's depth relative to its parent when it wakes; the other public fields are only
 * stored here.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
    public class AUStaticText : MonoBehaviour
    {
        public string m_text;
        public Font m_font;
        public float m_font_pt_size;
        public Color m_color;
        public Vector3 m_position;

        private TextMesh m_text_mesh;

        void Awake()
        {
            // Only z changes, to parent z plus m_position.z, so a parent transform must exist
            // before Awake.
            transform.position = new Vector3(transform.position.x, transform.position.y, transform.parent.position.z + m_position.z);
        }

        void Update()
        {

        }
    }
}
