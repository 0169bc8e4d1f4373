// Part of the stand-in of the Unity engine: meshes and the components that hold and draw them (data kept, nothing drawn).
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		Vector2[] m_uv2 = new Vector2[0];
		Color[] m_colors = new Color[0];
		int[] m_triangles = new int[0];

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		// Like the engine, the arrays are handed out and taken in as copies.
		public Vector3[] vertices { get { return Copy(m_vertices); } set { m_vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }
		public Color32[] colors32
		{
			get { return Array.ConvertAll(m_colors, c => (Color32)c); }
			set { m_colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
		}
		// Like the engine, assigning the triangles recalculates the bounds.
		public int[] triangles { get { return Copy(m_triangles); } set { m_triangles = Copy(value); RecalculateBounds(); } }
		public Bounds bounds { get; set; }

		public void Clear()
		{
			m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_uv = new Vector2[0]; m_uv2 = new Vector2[0];
			m_colors = new Color[0]; m_triangles = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = m_vertices[0], hi = m_vertices[0];
			foreach (Vector3 v in m_vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}

		public void RecalculateNormals()
		{
			var n = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
				Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_normals = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_owned;

		/// <summary>The filter's own mesh: made on first use from a copy of the shared mesh, as the engine does.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_owned || m_mesh == null)
				{
					m_mesh = m_mesh == null ? new Mesh() : Instantiate(m_mesh);
					m_owned = true;
				}
				return m_mesh;
			}
			set { m_mesh = value; m_owned = true; }
		}
		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_owned = false; } }
	}

	public class Renderer : Component
	{
		Material m_material;
		bool m_ownsMaterial;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial { get { return m_material; } set { m_material = value; m_ownsMaterial = false; } }

		/// <summary>The renderer's own material: on first use a copy of the shared one, as the engine does.</summary>
		public Material material
		{
			get
			{
				if (!m_ownsMaterial && m_material != null)
				{
					string name = m_material.name;
					m_material = Instantiate(m_material);
					m_material.name = name + " (Instance)";
				}
				m_ownsMaterial = true;
				return m_material;
			}
			set { m_material = value; m_ownsMaterial = true; }
		}

		internal override Object CloneShallow()
		{
			var copy = (Renderer)base.CloneShallow();
			copy.m_ownsMaterial = false;
			return copy;
		}

		/// <summary>The world box around the mesh of this object's MeshFilter (a point at the object when it has none).</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				Mesh m = f != null ? f.sharedMesh : null;
				if (m == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = m.bounds;
				Vector3 lo = transform.TransformPoint(b.min), hi = lo;
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? b.max.x : b.min.x, (i & 2) != 0 ? b.max.y : b.min.y, (i & 4) != 0 ? b.max.z : b.min.z);
					Vector3 w = transform.TransformPoint(corner);
					lo = Vector3.Min(lo, w); hi = Vector3.Max(hi, w);
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
	}
}
