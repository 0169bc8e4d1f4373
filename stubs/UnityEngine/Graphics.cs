// Part of the stand-in of the Unity engine: the drawing calls (the stand-in draws nothing).
namespace UnityEngine
{
	public static class Graphics
	{
		/// <summary>
		/// dest keeps its contents here; Unity's Blit renders source into dest.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class GL
	{
		public const int LINES = 1;

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Color(Color c) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void InvalidateState() { }
		public static void LoadOrtho() { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = UnityEngine.Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
