using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Represents a 3D textured plane for displaying already loaded textures as plain images
	/// </summary>
	[AddComponentMenu("Calmenia/AU Plane")]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class AUPlane : MonoBehaviour
	{
		/** The texture to be rendered in this plane. */
		[SerializeField]
		private Texture _tex;
		public Texture texture 
		{ 
			get { return _tex; }
			set
			{
				_tex = value; 
				CreateMaterial(value);
			}
		}

		/** The initial size with which to create the mesh with. */
		[SerializeField] private Vector2 _size;
		
		private AULayer _layer;
		/// <summary>
		/// Unity null check on a destroyed component makes the cached field refetch instead of
		/// returning a dead reference.
		/// </summary>
		private AULayer layer { get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); } }

		private MeshFilter _meshFilter;
		private MeshFilter meshFilter { get { return _meshFilter ? _meshFilter : (_meshFilter = GetComponent<MeshFilter>()); } }

		private MeshRenderer _meshRenderer;
		private MeshRenderer meshRenderer { get { return _meshRenderer ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>()); } }
		
		private Mesh mesh 
		{
			get 
			{ 
				// outside playback accessing meshFilter.mesh leaks a new mesh each Awake, and accessing it in Awake causes
				// undefined behaviour. On the other hand, from within the game sometimes it can happen that this
				// script is still in Awake phase while an AULayer tries to pick up the mesh, causing it to leak
				// the same way
				if(!Application.isPlaying)
					return meshFilter.sharedMesh;

				// detect whether we have a leaked mesh to use it rather than discard it. This is to avoid the case
				// when the script tries to pick up both the mesh in OnEnable (using this getter)  AND the layer 
				// tries to pick it up in its Awake
				if(meshFilter.mesh.vertices.Length > 0) 
					return meshFilter.mesh;

				// nasty return :(
				// null signals that none of the above conditions matched and the object is still yet to be 
				// initialized or we may be missing a mesh. In this case, creation a new mesh should be performed
				// to ensure no other object requests it from us
				return null;
			}
			set 
			{ 
				if(!Application.isPlaying)
					meshFilter.sharedMesh = value; 
				else
					meshFilter.mesh = value; 
			}
		}
		private Material material 
		{ 
			get 
			{ 
				if(!Application.isPlaying)
					return meshRenderer.sharedMaterial; 
				else 
					return meshRenderer.material; 
			} 
			set 
			{ 
				if(!Application.isPlaying)
					meshRenderer.sharedMaterial = value; 
				else
					meshRenderer.material = value; 
			} 
		}

		/// <summary>
		/// Gets the size in pixels. Setting a size will update the mesh accordingly
		/// </summary>
		public Vector2 Size 
		{
			get { return _size; }
			set 
			{
				_size = value;
				CreateMesh(_size);
			}
		}

		/// <summary>
		/// Called whenever anchor has changed. Should be called by AULayer only
		/// </summary>
		public void OnAnchorChanged()
		{
			// Vertices rebuild with the same size but the new anchor's origin; if there is no mesh
			// nothing changes.
			UpdateVertices(layer.size); // keep same size
		}
		
		/// <summary>
		/// Creates a new mesh if none is present but there is also no mesh partner (i.e. AULayer on the same object).
		/// This check is necessary because outside playback accessing the MeshFilter.mesh leaks a new mesh on Awake,
		/// while within gameplay an AULayer communicating with this script may try to access the mesh while this object
		/// is in its Awake phase
		/// </summary>
		private void Awake()
		{
			// A null return from the getter also covers an empty mesh, so a fresh mesh is built
			// here before other components' Awake can ask for one.
			if(!mesh)
			{
				// allocate mesh when Awake for partner AULayer / scripts to acquire it already 
				// preset in their own Awake calls
				CreateMissingMesh();
			}
		}
		
		private void OnDestroy()
		{
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}

		/// <summary>
		/// Creates the missing mesh without changing the existing components' values.
		/// </summary>
		private void CreateMissingMesh()
		{
			// recreate a mesh that we destroyed at the last demolition phase
			CreateMesh(_size);
		}

		/// <summary>
		/// Updates mesh UVs to use the specified pixel subregion
		/// </summary>
		/// <param name="xStart">A normalized pixel location [0;1] indicating the UV x coordinate for the bottom left corner</param>
		/// <param name="xEnd">A normalized pixel location [0;1] indicating the UV x coordinate for the top right corner</param>
		/// <param name="yStart">A normalized pixel location [0;1] indicating the UV y coordinate for the bottom left corner</param>
		/// <param name="yEnd">A normalized pixel location [0;1] indicating the UV y coordinate for the top right corner</param>
		public void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			Vector2[] uvs = new Vector2[4];
			
			if (rotated)
			{
				// Rotated source region: the texture's x runs down the quad, so the corner order
				// swaps axes.
				uvs[0] = new Vector2(xEnd, yEnd);
				uvs[1] = new Vector2(xEnd, yStart);
				uvs[2] = new Vector2(xStart, yEnd);
				uvs[3] = new Vector2(xStart, yStart);
			}
			else
			{
				uvs[0] = new Vector2(xStart, yEnd);
				uvs[1] = new Vector2(xEnd, yEnd);
				uvs[2] = new Vector2(xStart, yStart);
				uvs[3] = new Vector2(xEnd, yStart);
			}
			
			if(mesh)
				mesh.uv = uvs;
			else
				Debug.LogError("Can not update UVs because there is no mesh");
		}
		
		/// <summary>
		/// Updates only the mesh vertices.
		/// </summary>
		/// <param name="newSize">New size</param>
		private void UpdateVertices(Vector2 newSize)
		{
			Vector3[] vertices = new Vector3[4];
			
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				
				vertices[0] = new Vector3(-newSize.x / 2, newSize.y / 2, 0);
				vertices[1] = new Vector3(newSize.x / 2, newSize.y / 2, 0);
				vertices[2] = new Vector3(-newSize.x / 2, -newSize.y / 2, 0);
				vertices[3] = new Vector3(newSize.x / 2, -newSize.y / 2, 0);
				break;
				
			case AULayer.Anchor.BottomLeft:
				
				vertices[0] = new Vector3(0, newSize.y, 0);
				vertices[1] = new Vector3(newSize.x, newSize.y, 0);
				vertices[2] = new Vector3(0, 0, 0);
				vertices[3] = new Vector3(newSize.x, 0, 0);
				break;
				
			case AULayer.Anchor.TopLeft:
				
				vertices[0] = new Vector3(0, 0, 0);
				vertices[1] = new Vector3(newSize.x, 0, 0);
				vertices[2] = new Vector3(0, -newSize.y, 0);
				vertices[3] = new Vector3(newSize.x, -newSize.y, 0);
				break;
			}
			
			if(mesh)
			{
				mesh.vertices = vertices;
				mesh.RecalculateBounds();
				
				layer.OnVerticesUpdate();
			}
		}

		/// <summary>
		/// Create mesh from scratch with initial vertices, indices, normals, colors and uvs
		/// </summary>
		private void CreateMesh(Vector2 textureSize)
		{
			// The guard reads _size, not the argument, so a positive textureSize is ignored while
			// the stored size is zero or negative, and nothing is created.
			if(_size.x <= 0 || _size.y <= 0)
			{
				// do nothing if the user wishes to declare his intent to
				// let the layer update it by itself
				return;
			}

			// initialize our plane's vertices
			Vector3[] vertices = new Vector3[4];
			
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				
				vertices[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0);
				vertices[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0);
				vertices[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0);
				vertices[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0);
				break;
				
			case AULayer.Anchor.BottomLeft:
				
				vertices[0] = new Vector3(0, textureSize.y, 0);
				vertices[1] = new Vector3(textureSize.x, textureSize.y, 0);
				vertices[2] = new Vector3(0, 0, 0);
				vertices[3] = new Vector3(textureSize.x, 0, 0);
				break;
				
			case AULayer.Anchor.TopLeft:
				
				vertices[0] = new Vector3(0, 0, 0);
				vertices[1] = new Vector3(textureSize.x, 0, 0);
				vertices[2] = new Vector3(0, -textureSize.y, 0);
				vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0);
				break;
			}
			
			// outline how the vertices will be connected
			int[] triangles = new int[] { 0, 1, 2, 2, 1, 3 };

			// describe all normal orientations
			Vector3[] normals = new Vector3[4];
			// Normals face -Z, toward a camera looking down +Z.
			Vector3 normal = new Vector3(0.0f, 0.0f, -1.0f); 
			normals[0] = normal;
			normals[1] = normal;
			normals[2] = normal;
			normals[3] = normal;
			
			// set corner colors
			Color[] colors = new Color[4];
			// Vertex alpha is taken from the layer once at creation; later opacity changes are not
			// written here.
			Color color = Color.white; color.a = layer.worldOpacity;
			colors[0] = color;
			colors[1] = color;
			colors[2] = color;
			colors[3] = color;

			Mesh m = new Mesh();
			m.vertices = vertices;
			m.triangles = triangles;
			m.normals = normals;
			m.colors = colors;
			// The old mesh is destroyed only after the new one is fully built, then replaced, so
			// the filter never holds a half-made mesh.
			DestroyCurrentMesh();
			this.mesh = m;
			
			// Full texture by default; callers narrow it later through UpdateUVs.
			UpdateUVs(0, 0, 1, 1, false);
		}
		
		/// <summary>
		/// Create material from existing texture using the ex2D alpha blended shader
		/// </summary>
		/// <param name="tex">
		/// The existing texture
		/// </param>
		private void CreateMaterial(Texture tex)
		{
			// setup shader
			Material mat = new Material(Shader.Find("ex2D/Alpha Blended"));
			mat.name = tex ? tex.name : string.Empty;
			mat.color = Color.white;
			mat.SetTexture("_MainTex", tex);
			
			// apply
			DestroyCurrentMaterial();
			this.material = mat;
			
			meshRenderer.enabled = true;	
		}
		
		private void DestroyCurrentMesh()
		{
			if(Application.isPlaying && this.mesh)
				DestroyImmediate(this.mesh);
		}
		
		private void DestroyCurrentMaterial()
		{
			// In edit mode the material is a shared asset and must not be destroyed.
			if(Application.isPlaying && this.material)
				DestroyImmediate(this.material);
		}
	}
}
