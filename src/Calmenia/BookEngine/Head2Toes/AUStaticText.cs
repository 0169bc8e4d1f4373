using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes {
public class AUStaticText : MonoBehaviour {
	public string m_text; // text to show
	public Font m_font; // font to use
	public float m_font_pt_size; // font size in pt
	public Color m_color; // font color
	public Vector3 m_position; // position from root object, where 0,0,0 is centered
	private TextMesh m_text_mesh;
	
	/// <summary>
	/// Needs a TextMesh and MeshRenderer on this object and a parent transform; m_font must be set.
	/// </summary>
	void Awake() {
		m_text_mesh = GetComponent<TextMesh>();
		m_text_mesh.font = m_font;
		m_text_mesh.text = m_text;
		// The point size is truncated to a whole font size, so 12.7 becomes 12.
		m_text_mesh.fontSize = (int)m_font_pt_size;
		GetComponent<MeshRenderer>().material = m_font.material;
		// Alpha is forced to 1, so any transparency in m_color is ignored.
		m_text_mesh.renderer.material.color = new Color(m_color.r, m_color.g, m_color.b, 1.0f);
		// X and Y are absolute world positions, while Z is offset from the parent's Z.
		transform.position = new Vector3(m_position.x, m_position.y, transform.parent.position.z + m_position.z);
	}
	
	void Update() {
	}
}

}
