using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	/*
	 * Class used for displaying static text
	 * 
	 */
	public class AUStaticText : MonoBehaviour 
	{
		public string			m_text; 												/** Initialization text  */
		public Font				m_font; 												/** The font you want to use */
		public float			m_font_pt_size;											/** The font size in points  */
		public Color			m_color;												/** The color of the text, transparency is ignored */
		public Vector3			m_position;												/** Position of the text */
		
		private TextMesh		m_text_mesh;											/** Text mesh to hold the varied properties of the text */
		
		
		private void Awake() 
		{
			m_text_mesh = GetComponent<TextMesh>();										/** Get the text mesh */
			m_text_mesh.font = m_font;													/** Assign the font */
			m_text_mesh.text = m_text;													/** Assign the text */
			// The point size is truncated, so 11.9 becomes 11.
			m_text_mesh.fontSize = (int)m_font_pt_size;									/** Assign the font size */
			// The font's own material must be used or the glyphs render from the wrong texture;
			// this needs m_font to be set before Awake.
			GetComponent<MeshRenderer>().material = m_font.material;					/** Assign the correct material  */
			// Alpha is forced to 1, e.g. a colour of (1, 0, 0, 0.3) renders as opaque red.
			m_text_mesh.renderer.material.color = new Color(m_color.r, m_color.g, m_color.b, 1.0f); /** Assign the color */
			// x and y are used as given, but z is offset from the parent's z so the text sits
			// relative to its parent's depth; this requires a parent transform.
			transform.position = new Vector3(m_position.x, m_position.y, this.transform.parent.position.z + m_position.z); /** Assign position and pre translate for initial z co-ordinate */
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}
	}
}
