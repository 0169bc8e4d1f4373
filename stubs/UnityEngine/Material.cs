// Part of the stand-in of the Unity engine: materials and shaders (properties kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		/// <summary>Every shader name resolves: the stand-in keeps one named Shader per name.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			// A name not seen before gets a new Shader stored under it, so a non-null name never
			// gives null here, unlike Unity, which returns null when no such shader exists.
			if (!s_shaders.TryGetValue(name, out s) || s == null) s_shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Matrix4x4> m_matrices = new Dictionary<string, Matrix4x4>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			CopyProperties(source, this);
		}

		internal override Object CloneShallow()
		{
			var copy = (Material)base.CloneShallow();
			CopyProperties(this, copy);
			return copy;
		}

		static void CopyProperties(Material from, Material to)
		{
			to.m_colors = new Dictionary<string, Color>(from.m_colors);
			to.m_floats = new Dictionary<string, float>(from.m_floats);
			to.m_vectors = new Dictionary<string, Vector4>(from.m_vectors);
			to.m_matrices = new Dictionary<string, Matrix4x4>(from.m_matrices);
			to.m_textures = new Dictionary<string, Texture>(from.m_textures);
			to.mainTextureOffset = from.mainTextureOffset;
			to.mainTextureScale = from.mainTextureScale;
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get; set; } = new Vector2(0f, 0f);
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

		static T Get<T>(Dictionary<string, T> d, string name, T fallback) { T v; return d.TryGetValue(name, out v) ? v : fallback; }

		public void SetColor(string propertyName, Color color) { m_colors[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(m_colors, propertyName, Color.white); }
		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(m_floats, propertyName, 0f); }
		public void SetVector(string propertyName, Vector4 vector) { m_vectors[propertyName] = vector; }
		public void SetMatrix(string propertyName, Matrix4x4 matrix) { m_matrices[propertyName] = matrix; }
		public void SetTexture(string propertyName, Texture texture) { m_textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get(m_textures, propertyName, null); }

		/// <summary>
		/// Always returns true and activates nothing, whatever the pass index, while Unity's
		/// SetPass activates that pass and can return false.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}
}
