/*
 * Builds and keeps a four-vertex textured quad on the same GameObject. Size drives CreateMesh, the
 * layer's anchor decides where the quad sits around the origin, and texture builds a new material
 * each time it is set. Outside play mode the shared mesh and material are read and written. In
 * play mode the per-object instances are used, and they are destroyed when replaced or when the
 * component is destroyed.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[ExecuteInEditMode()]
	[AddComponentMenu("Calmenia/AU Plane")]
	public class AUPlane : MonoBehaviour {

		private AULayer _layer;
		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;
		
		
		[SerializeField]
		private Texture _tex;
		
		public Texture texture {
			set {
				_tex = value;
				CreateMaterial(value);
			}
			get {return _tex;}
		}
		
		
		private AULayer layer { 
			get { 
				// Unity's object bool test also treats a destroyed component as missing, so a
				// fresh lookup follows.
				if(_layer) return _layer;	
				return _layer = gameObject.GetComponent<AULayer>();
			}
		}
			
		private MeshFilter meshFilter {
			get {
				if(_meshFilter) return _meshFilter;
				return _meshFilter = gameObject.GetComponent<MeshFilter>();
			}
		}

		private MeshRenderer meshRenderer {
			get {
				if(_meshRenderer) return _meshRenderer;	
				return _meshRenderer = gameObject.GetComponent<MeshRenderer>();
			}
		}
		
		private Mesh mesh { 
			get { 
				if(!Application.isPlaying) return meshFilter.sharedMesh;
				// In play mode a mesh with no vertices counts as missing, so Awake builds one for
				// it.
				if(meshFilter.mesh.vertices.Length > 0) return meshFilter.mesh;
				return null;
			}
			set { 
				if(!Application.isPlaying) meshFilter.sharedMesh = value;
				else meshFilter.mesh = value;
				
			}
		}
		
		private Material material { 
			get { 
				if(!Application.isPlaying) return meshRenderer.sharedMaterial;
				return meshRenderer.material;
			}
			set { 
				if(!Application.isPlaying) meshRenderer.sharedMaterial = value;
				else meshRenderer.material = value;
				
			}
		}
		
		
		
		#region Coordinates
		[SerializeField]
		private Vector2 _size = new Vector2();
		public Vector2 Size {
			get { return _size; }
			set { _size = value; CreateMesh(_size); }
		}
		#endregion
		
		
		#region Methods
		public void OnAnchorChanged() {
			UpdateVertices(layer.size);
		}
		
		
		
		private void Awake() {
			// Awake runs in edit mode as well, because of ExecuteInEditMode.
			if(!mesh) CreateMissingMesh();
		}
		
		private void OnDestroy() {
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}
		
		private void CreateMissingMesh() {
			CreateMesh(_size);
		}
		
		
		/// <summary>
		/// Corners are 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right, matching the vertex
		/// order. With rotated set, corner 0 takes the texture's top-right and corner 1 its
		/// bottom-right, so the image is turned a quarter turn.
		/// </summary>
		public void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated = false) {
			Vector2[] uvs = new Vector2[4];
			if(!rotated) {
				uvs[0] = new Vector2(xStart, yEnd);
				uvs[1] = new Vector2(xEnd,	 yEnd);
				uvs[2] = new Vector2(xStart, yStart);
				uvs[3] = new Vector2(xEnd,	 yStart);
			} else {
				uvs[0] = new Vector2(xEnd,	 yEnd);
				uvs[1] = new Vector2(xEnd,	 yStart);
				uvs[2] = new Vector2(xStart, yEnd);
				uvs[3] = new Vector2(xStart, yStart);
			}
			if(mesh) mesh.uv = uvs;
			else Debug.LogError("Can not update UVs because there is no mesh");
		}
		
		
		/// <summary>
		/// Moves the corners of the existing mesh without rebuilding it, then lets the layer react
		/// to the new bounds.
		/// </summary>
		private void UpdateVertices(Vector2 newSize) {
			Vector3[] vertices = new Vector3[4];
			switch(layer.anchor)  {
			// Example for size (4, 2): Center gives corners from (-2, 1) to (2, -1), BottomLeft
			// gives (0, 0) to (4, 2), and TopLeft hangs the quad below the origin, down to y = -2.
			case AULayer.Anchor.Center: 
				vertices[0] = new Vector3(-newSize.x/2,	 newSize.y/2, 0);
				vertices[1] = new Vector3( newSize.x/2,	 newSize.y/2, 0);
				vertices[2] = new Vector3(-newSize.x/2,	-newSize.y/2, 0);
				vertices[3] = new Vector3( newSize.x/2,	-newSize.y/2, 0);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0, 			newSize.y,	0);
				vertices[1] = new Vector3(newSize.x,	newSize.y,	0);
				vertices[2] = new Vector3(0,			0,			0);
				vertices[3] = new Vector3(newSize.x,	0,			0);
				break;
			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0, 			0,			0);
				vertices[1] = new Vector3(newSize.x,	0,			0);
				vertices[2] = new Vector3(0,			-newSize.y,	0);
				vertices[3] = new Vector3(newSize.x,	-newSize.y,	0);
				break;
			}

			if(mesh) {
				mesh.vertices = vertices;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}
		
		private void CreateMesh(Vector2 textureSize) {
			// The check uses _size, not the argument. Nothing is built while either component is
			// zero or negative, and any existing mesh is kept.
			if(_size.x <= 0 || _size.y <= 0) return;
			
			Vector3[] vertices = new Vector3[4];
			switch(layer.anchor)  {
			case AULayer.Anchor.Center: 
				vertices[0] = new Vector3(-textureSize.x/2,	 textureSize.y/2, 0);
				vertices[1] = new Vector3( textureSize.x/2,	 textureSize.y/2, 0);
				vertices[2] = new Vector3(-textureSize.x/2,	-textureSize.y/2, 0);
				vertices[3] = new Vector3( textureSize.x/2,	-textureSize.y/2, 0);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0, 				textureSize.y,	  0);
				vertices[1] = new Vector3(textureSize.x,	textureSize.y,	  0);
				vertices[2] = new Vector3(0,				0,			      0);
				vertices[3] = new Vector3(textureSize.x,	0,			      0);
				break;
			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0, 				0,			      0);
				vertices[1] = new Vector3(textureSize.x,	0,			      0);
				vertices[2] = new Vector3(0,				-textureSize.y,	  0);
				vertices[3] = new Vector3(textureSize.x,	-textureSize.y,	  0);
				break;
			}
			
			// Two triangles share the diagonal from corner 1 to corner 2.
			int[] triangles = {0,1,2,2,1,3};
			Vector3[] normals = new Vector3[4];
			Vector3 normal = new Vector3(0,0,-1);
			normals[0] = normal;
			normals[1] = normal;
			normals[2] = normal;
			normals[3] = normal;
			Color[] colors = new Color[4];
			Color c = Color.white;
			// Vertex alpha takes the layer's opacity only when the mesh is built.
			c.a = layer.worldOpacity;
			colors[0] = c;
			colors[1] = c;
			colors[2] = c;
			colors[3] = c;
			
			Mesh m = new Mesh();
			m.vertices = vertices;
			m.triangles = triangles;
			m.normals = normals;
			m.colors = colors;
			
			// The old play-mode instance is destroyed before it is replaced. UpdateUVs comes after
			// the assignment because it writes to the current mesh.
			DestroyCurrentMesh();
			mesh = m;
			
			UpdateUVs(0,0,1,1, false);
		}
		
		
		private void CreateMaterial(Texture tex) {
			// Finds the shader by name at run time. The texture goes into the standard _MainTex
			// slot, and the renderer is switched on once a material exists.
			Material m = new Material(Shader.Find("ex2D/Alpha Blended"));
			m.name = tex ? tex.name : string.Empty;
			m.color = Color.white;
			m.SetTexture("_MainTex", tex);
				
			DestroyCurrentMaterial();
			material = m;
			meshRenderer.enabled = true;
		}
		
		private void DestroyCurrentMesh() {
			// Outside play mode the mesh is the shared asset, so it is left alone.
			if(Application.isPlaying && mesh) DestroyImmediate(mesh);
		}
		
		private void DestroyCurrentMaterial() {
			// It is necessary to destroy previously create material to preverve memory and internal unity resources !
			if(Application.isPlaying) if(material) DestroyImmediate(material);
		}
		
		#endregion
		
	}
}
