// Stand-in of the ex2D sprite library: a text drawn with a bitmap font, as a mesh of one quad per
// glyph (top-left at the object's origin) whose vertex colors run from topColor to botColor.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteFont : MonoBehaviour
{
	[SerializeField] string m_text = "";
	[SerializeField] exBitmapFont m_fontInfo;
	[SerializeField] Color m_topColor = Color.white;
	[SerializeField] Color m_botColor = Color.white;

	public string text { get { return m_text; } set { m_text = value ?? ""; Commit(); } }
	public exBitmapFont fontInfo { get { return m_fontInfo; } set { m_fontInfo = value; Commit(); } }
	public Color topColor { get { return m_topColor; } set { m_topColor = value; Commit(); } }
	public Color botColor { get { return m_botColor; } set { m_botColor = value; Commit(); } }

	void Awake()
	{
		Commit();
	}

	/// <summary>Rebuilds the mesh from the text, the font and the colors.</summary>
	public void Commit()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null)
			filter = gameObject.AddComponent<MeshFilter>();
		if (GetComponent<MeshRenderer>() == null)
			gameObject.AddComponent<MeshRenderer>();

		var vertices = new List<Vector3>();
		var colors = new List<Color>();
		var triangles = new List<int>();
		float lineHeight = m_fontInfo != null ? m_fontInfo.lineHeight : 0f;
		float x = 0f, y = 0f;
		foreach (char c in m_text)
		{
			if (c == '\n')
			{
				x = 0f;
				y -= lineHeight;
				continue;
			}
			exBitmapFont.CharInfo info = m_fontInfo != null ? m_fontInfo.GetCharInfo(c) : null;
			// A glyph the font lacks takes a box half a line wide.
			float w = info != null ? info.width : lineHeight / 2f;
			float h = info != null ? info.height : lineHeight;
			float left = x + (info != null ? info.xoffset : 0);
			float top = y - (info != null ? info.yoffset : 0);
			int v = vertices.Count;
			vertices.Add(new Vector3(left, top - h, 0f));
			vertices.Add(new Vector3(left, top, 0f));
			vertices.Add(new Vector3(left + w, top, 0f));
			vertices.Add(new Vector3(left + w, top - h, 0f));
			colors.Add(m_botColor);
			colors.Add(m_topColor);
			colors.Add(m_topColor);
			colors.Add(m_botColor);
			triangles.AddRange(new[] { v, v + 1, v + 2, v, v + 2, v + 3 });
			x += info != null ? info.xadvance : w;
		}

		// A fresh mesh each time, so a copy made by Instantiate never shares its mesh with the original.
		var mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.colors = colors.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
		filter.mesh = mesh;
	}
}
