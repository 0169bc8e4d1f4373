/*
 * Applies the inspector text, font, truncated size, opaque colour and position to this object's
 * TextMesh once, in Awake.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
public class AUStaticText : MonoBehaviour 
{

	public string m_text;
	public Font m_font;
	public float m_font_pt_size;
	public Color m_color;
	public Vector3 m_position;

	private TextMesh m_text_mesh;


	void Awake ()
	{
		m_text_mesh = GetComponent<TextMesh>();
		m_text_mesh.font = m_font;
		m_text_mesh.text = m_text;
		m_text_mesh.fontSize = (int)m_font_pt_size;
		GetComponent<MeshRenderer>().material = m_font.material;
		m_text_mesh.renderer.material.color = new Color(m_color.r, m_color.g, m_color.b, 1.0f);
		// x and y are set as world values, while z is an offset from the parent's z, so a parent
		// is required.
		this.transform.position = new Vector3(m_position.x, m_position.y, this.transform.parent.position.z + m_position.z);
	}
	 
	void Update () 
	{

	}
}
}
