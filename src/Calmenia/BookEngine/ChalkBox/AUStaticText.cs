/*
 * Configures a sibling TextMesh once in Awake from inspector fields. It sets the font, text, size,
 * opaque color and position.
 */
using UnityEngine;

namespace Calmenia.BookEngine.ChalkBox	{
	public class AUStaticText : MonoBehaviour {
		public string m_text;
		public Font m_font;
		public float m_font_pt_size;
		public Color m_color;
		public Vector3 m_position;
	
		private TextMesh m_text_mesh;

		void Awake () {
			m_text_mesh = GetComponent<TextMesh>();
			m_text_mesh.font = m_font;
			m_text_mesh.text = m_text;
			// The size is truncated, so 12.7 points becomes 12.
			m_text_mesh.fontSize = ( int )m_font_pt_size;
			m_text_mesh.GetComponent<MeshRenderer>().material = m_font.material;
			// Alpha is forced to 1, whatever m_color holds.
			m_text_mesh.renderer.material.color = new Color( m_color.r, m_color.g, m_color.b, 1.0f );
			// x and y are set in world space, while z is offset from the parent's z. A parent is
			// required.
			transform.position = new Vector3( m_position.x, m_position.y, transform.parent.position.z + m_position.z );
		}
	
		void Update () {
		}
	}
}
