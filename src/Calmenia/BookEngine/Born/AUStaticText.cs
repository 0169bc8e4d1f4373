using UnityEngine;

namespace Calmenia.BookEngine.Born {
/// <summary>
/// The class to create Text in the game.
/// </summary>
public class AUStaticText: MonoBehaviour
{
	#region Vars

	// This is the text to display
	public string 			m_text;

	// This is the custom font to use:
	public Font 			m_font;

	// This is the point size to use for the font
	public float			m_font_pt_size;

	// This is the color to use for the text:
	public Color 			m_color;

	/// <summary>
	/// x and y are absolute world coordinates; z is an offset from the parent's z.
	/// </summary>
	public Vector3			m_position;

	/// <summary>
	/// Requires a TextMesh on this GameObject; Awake fails without it.
	/// </summary>
	private TextMesh 		m_text_mesh;

	#endregion


	#region Mono

	/// <summary>
	/// This function is called by Unity once the script is initialized
	/// </summary>
	private void Awake()
	{
		// Get TextMesh component
      	this.m_text_mesh = 
			( (TextMesh) this.GetComponent(typeof(TextMesh)) );

		// First step, attach the custom font to this component
		this.m_text_mesh.font = m_font;

		// Assign some text to display!
		this.m_text_mesh.text = m_text;

		// Use the specified "Font Size" as size for this text
		this.m_text_mesh.fontSize = (int) m_font_pt_size;

		// Get the MeshRenderer component
		MeshRenderer meshRenderer =
			((MeshRenderer) this.m_text_mesh.GetComponent(typeof(MeshRenderer)));

		// Set the material property (required so that Unity knows which image to grab from)
		meshRenderer.material = m_font.material;
		
		// Set the color property, fully opaque
		m_text_mesh.renderer.material.color = new Color(m_color.r, m_color.g, m_color.b, 1);
		// Finally, set the position of the text
		this.transform.position = new Vector3( m_position.x , m_position.y , 
			transform.parent.position.z + m_position.z);
	}
	
	/// <summary>
	/// This function is called every frame by Unity to update the state of things
	/// </summary>
	private void Update()
	{
	}

	#endregion
}
}
