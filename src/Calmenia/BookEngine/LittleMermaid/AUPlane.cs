/*
 * Builds and maintains a textured four-vertex quad for the AULayer on the same GameObject. The
 * size and the layer's anchor decide where the corners sit. CreateMesh builds the whole quad when
 * Size is set or when Awake finds no usable mesh, and OnAnchorChanged moves only the vertices.
 * Setting texture builds a new material around it. In play mode the renderer's own mesh and
 * material are used and destroyed on replacement and in OnDestroy; in edit mode the shared ones
 * are used and never destroyed here.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[AddComponentMenu("Calmenia/AU Plane")]
	[ExecuteInEditMode]
	public class AUPlane : MonoBehaviour
	{
		[SerializeField]
		private Texture _tex;
		[SerializeField]
		private Vector2 _size;
		private AULayer _layer;
		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;
		
		public Texture texture {
			get {
				return _tex;
			}
			set {
				_tex = value;
				CreateMaterial(value);
			}
		}
		
		private AULayer layer {
			get {
				// Cached lazily with Unity's implicit bool test, so a missing cache is filled by
				// GetComponent on the next access.
				return _layer ? _layer : (_layer = GetComponent<AULayer>());
			}
		}
		
		private MeshFilter meshFilter {
			get {
				return _meshFilter ? _meshFilter : (_meshFilter = GetComponent<MeshFilter>());
			}
		}
		
		private MeshRenderer meshRenderer {
			get {
				return _meshRenderer ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>());
			}
		}
		
		private Mesh mesh {
			get {
				// Edit mode works on sharedMesh. In play mode a mesh with no vertices counts as
				// missing, which makes Awake build one.
				if (!Application.isPlaying) {
					return meshFilter.sharedMesh;
				} else {
					if (meshFilter.mesh.vertices.Length > 0) {
						return meshFilter.mesh;
					} else {
						return null;
					}
				}
			}
			set {
				if (!Application.isPlaying) {
					meshFilter.sharedMesh = value;
				} else {
					meshFilter.mesh = value;
				}
			}
		}
		
		private Material material {
			get {
				if (!Application.isPlaying) {	
					return meshRenderer.sharedMaterial;
				} else {
					return meshRenderer.material;
				}
			}
			set {
				if (!Application.isPlaying) {
					meshRenderer.sharedMaterial = value;
				} else {
					meshRenderer.material = value;
				}
			}
		} 
		
		public Vector2 Size {
			get {
				return _size;
			}
			set {
				_size = value;
				CreateMesh (_size);
			}
		}
		
		public void OnAnchorChanged()
		{
			// Only vertex positions change here; triangles, UVs, normals and colors stay as built.
			UpdateVertices(layer.size);
		}
		
		private void Awake()
		{
			if (mesh == null) {
				CreateMissingMesh();
			}
		}
		
		private void OnDestroy()
		{
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}
		
		private void CreateMissingMesh()
		{
			CreateMesh (_size);
		}
		
		public void UpdateUVs (float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			Vector2[] uvs = new Vector2[4];

			// Vertex order is top-left, top-right, bottom-left, bottom-right. The rotated branch
			// reads the texture region turned a quarter turn.
			if (rotated) {
				uvs[0] = new Vector2(xEnd, yEnd);
				uvs[1] = new Vector2(xEnd, yStart);
				uvs[2] = new Vector2(xStart, yEnd);
				uvs[3] = new Vector2(xStart, yStart);
			} else {
				uvs[0] = new Vector2(xStart, yEnd);
				uvs[1] = new Vector2(xEnd, yEnd);
				uvs[2] = new Vector2(xStart, yStart);
				uvs[3] = new Vector2(xEnd, yStart);
			}

			if (mesh != null) {
				mesh.uv = uvs;
			} else {
				Debug.LogError("Can not update UVs because there is no mesh");
			}
		}
		
		private void UpdateVertices (Vector2 newSize)
		{
			Vector3[] verts = new Vector3[4];
			
			// Example for size (4,2): Center puts the corners at x ±2 and y ±1; BottomLeft spans x
			// 0..4 and y 0..2; TopLeft spans x 0..4 and y 0..-2.
			switch (layer.anchor) {
			case AULayer.Anchor.Center:
				verts [0] = new Vector3 (-newSize.x / 2f, newSize.y / 2f, 0f);
				verts [1] = new Vector3 (newSize.x / 2f, newSize.y / 2f, 0f);
				verts [2] = new Vector3 (-newSize.x / 2f, -newSize.y / 2f, 0f);
				verts [3] = new Vector3 (newSize.x / 2f, -newSize.y / 2f, 0f);
				break;
				
			case AULayer.Anchor.BottomLeft:
				verts [0] = new Vector3 (0, newSize.y, 0f);
				verts [1] = new Vector3 (newSize.x, newSize.y, 0f);
				verts [2] = new Vector3 (0, 0f, 0f);
				verts [3] = new Vector3 (newSize.x, 0f, 0f);
				break;
				
			case AULayer.Anchor.TopLeft:
				verts [0] = new Vector3 (0, 0f, 0f);
				verts [1] = new Vector3 (newSize.x, 0f, 0f);
				verts [2] = new Vector3 (0, -newSize.y, 0f);
				verts [3] = new Vector3 (newSize.x, -newSize.y, 0f);
				break;
			}
			
			if (mesh != null) {
				mesh.vertices = verts;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}
		
		private void CreateMesh (Vector2 textureSize)
		{
			// Nothing is built until both size components are positive, so a zero or negative size
			// leaves any existing mesh in place.
			if (_size.x <= 0f || _size.y <= 0f) {
				return;
			}
			
			Vector3[] verts = new Vector3[4];
			
			switch (layer.anchor) {
			case AULayer.Anchor.Center:
				verts [0] = new Vector3 (-textureSize.x / 2f, textureSize.y / 2f, 0f);
				verts [1] = new Vector3 (textureSize.x / 2f, textureSize.y / 2f, 0f);
				verts [2] = new Vector3 (-textureSize.x / 2f, -textureSize.y / 2f, 0f);
				verts [3] = new Vector3 (textureSize.x / 2f, -textureSize.y / 2f, 0f);
				break;
				
			case AULayer.Anchor.BottomLeft:
				verts [0] = new Vector3 (0, textureSize.y, 0f);
				verts [1] = new Vector3 (textureSize.x, textureSize.y, 0f);
				verts [2] = new Vector3 (0, 0f, 0f);
				verts [3] = new Vector3 (textureSize.x, 0f, 0f);
				break;
				
			case AULayer.Anchor.TopLeft:
				verts [0] = new Vector3 (0, 0f, 0f);
				verts [1] = new Vector3 (textureSize.x, 0f, 0f);
				verts [2] = new Vector3 (0, -textureSize.y, 0f);
				verts [3] = new Vector3 (textureSize.x, -textureSize.y, 0f);
				break;
			}
						
			// Two triangles share the edge between vertex 1 and vertex 2; all normals face -Z.
			int[] tris = new int[]{ 0, 1, 2, 2, 1, 3 };
			
			Vector3[] normals = new Vector3[4];
			Vector3 normal = new Vector3 (0f, 0f, -1f);
			normals [0] = normal;
			normals [1] = normal;
			normals [2] = normal;
			normals [3] = normal;

			Color[] colors = new Color[4];
			Color color = Color.white;
			// Vertex alpha is read from the layer's worldOpacity once, at build time; later
			// opacity changes do not reach this mesh here.
			color.a = layer.worldOpacity;
			colors[0] = color;
			colors[1] = color;
			colors[2] = color;
			colors[3] = color;
			
			Mesh _mesh = new Mesh ();
			_mesh.vertices = verts;
			_mesh.triangles = tris;
			_mesh.normals = normals;
			_mesh.colors = colors;
			
			// The old mesh is destroyed before the new one is assigned. The UVs are then reset to
			// the full texture, 0..1 on both axes.
			DestroyCurrentMesh();
			mesh = _mesh;
			UpdateUVs (0, 0, 1, 1, false);
		}
		
		private void CreateMaterial (Texture tex)
		{
			// The shader is looked up by name. The material takes the texture's name, or an empty
			// name when no texture is given.
			Material mat = new Material (Shader.Find ("ex2D/Alpha Blended"));
			mat.name = tex ? tex.name : string.Empty;
			mat.color = Color.white;
			mat.SetTexture ("_MainTex", tex);
			
			DestroyCurrentMaterial();
			material = mat;
			meshRenderer.enabled = true;
		}
		
		private void DestroyCurrentMesh()
		{
			// Destroyed only in play mode, where the mesh belongs to this renderer; in edit mode
			// the shared mesh is left alone.
			if (Application.isPlaying && mesh != null) {
				DestroyImmediate (mesh);
			}
		}
		
		private void DestroyCurrentMaterial()
		{
			if (Application.isPlaying) {
				if (material != null) {
					DestroyImmediate(material);
				}
			}
		}
	}

}
