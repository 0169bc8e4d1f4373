// Part of the stand-in of the Unity engine: fonts, 3D text and text assets (kept, nothing drawn).
using System.Text;

namespace UnityEngine
{
	// Shared with GUIStyle (text placement and style).
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public sealed class Font : Object
	{
		public Material material { get; set; } = new Material((Shader)null);
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public Color color { get; set; } = Color.white;
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
		public float lineSpacing { get; set; } = 1f;
	}

	public class TextAsset : Object
	{
		byte[] m_bytes = new byte[0];

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
	}
}
