/*
 * Builds and maintains a textured quad for the layer on the same object. The quad has four
 * vertices placed by the layer's anchor, two triangles, front-facing normals, and vertex colors
 * that carry the layer's world opacity. Setting Size rebuilds the whole mesh, a layer anchor
 * change only moves the vertices, and setting texture builds a new material. In edit mode the mesh
 * and material are read and written through the shared slots and are never destroyed. In play mode
 * per-renderer instances are used, and the old instance is destroyed when it is replaced or when
 * the component is destroyed.
 */
namespace Calmenia.BookEngine.TeddyDay
{
		using UnityEngine;
			
		[ExecuteInEditMode]
		[AddComponentMenu("Calmenia/AU Plane")]
		[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
		public class AUPlane : MonoBehaviour
		{
			[SerializeField]
			private Texture _tex;

			[SerializeField]
			private Vector2 _size;

			private AULayer _layer;
			private MeshFilter _meshFilter;
			private MeshRenderer _meshRenderer;

			public Texture texture
			{
				get{return _tex;}
				set{_tex = value; CreateMaterial(value);}
			}

			private AULayer layer
			{
				get {
					if (_layer)
					{
						return _layer;
					}
					
					return _layer = GetComponent<AULayer>();
				}
			}
			
			private MeshFilter meshFilter {
				get {
					if (_meshFilter)
					{
						return _meshFilter;
					}
					
					return _meshFilter = GetComponent<MeshFilter>();
				}
			}

			private MeshRenderer meshRenderer {
				get {
					if (_meshRenderer) 
					{
						return _meshRenderer;
					}

					return _meshRenderer = GetComponent<MeshRenderer>();
				}
			}

			private Mesh mesh
			{
				get
				{
					if (!Application.isPlaying) 
					{
						return meshFilter.sharedMesh;
					}
					// In play mode MeshFilter.mesh hands back a per-filter instance; an instance
					// with no vertices is reported as null so that callers treat it as missing.
					return meshFilter.mesh.vertices.Length == 0 ? null : meshFilter.mesh;
				}
				set
				{
					if (!Application.isPlaying) 
					{
						meshFilter.sharedMesh = value;
					} 
					else 
					{
						meshFilter.mesh = value;
					}
				}
			}
			
			private Material material 
			{
				get 
				{ 
					// Play mode works on the renderer's own material instance, which
					// Renderer.material creates on first access; edit mode uses the shared slot.
					return Application.isPlaying ? meshRenderer.material : meshRenderer.sharedMaterial; 
				}
				set 
				{
					if (!Application.isPlaying) 
					{
						meshRenderer.sharedMaterial = value;
					} 
					else 
					{
						meshRenderer.material = value;
					}
				}
			}
				
			public Vector2 Size
			{
				get{return _size;}
				set
				{ 
					_size = value;
					CreateMesh(_size);
				}
			}

			public void OnAnchorChanged()
			{
				// Uses the layer's size rather than the serialized Size, and keeps the existing
				// triangles, colors and UVs.
				UpdateVertices (layer.size);
			}
			
			private void Awake () {
			// With no usable mesh, rebuild it from the stored size; a size with a zero or negative
			// side leaves the mesh missing.
			if (mesh == null)
						CreateMissingMesh ();
			}


			private void OnDestroy()
			{
				DestroyCurrentMesh();
				DestroyCurrentMaterial();
			}


			private void CreateMissingMesh () {
				CreateMesh (_size);
			}

			public void UpdateUVs(float xStart,float yStart,float xEnd, float yEnd, bool rotated)
			{
				// Vertex order is top-left, top-right, bottom-left, bottom-right. Unrotated, UV
				// (xStart,yEnd) goes to the top-left corner, so (0,0,1,1) shows the whole texture
				// upright. Rotated, the top-left vertex takes (xEnd,yEnd) and the top-right takes
				// (xEnd,yStart), turning the texture a quarter.
				Vector2[] uv = new Vector2[4];
				if (rotated) 
				{
					uv[0] = new Vector2(xEnd,yEnd);
					uv[1] = new Vector2(xEnd, yStart);
					uv[2] = new Vector2(xStart, yEnd);
					uv[3] = new Vector2(xStart, yStart);
				} else {
					uv[0] = new Vector2(xStart,yEnd);
					uv[1] = new Vector2(xEnd, yEnd);
					uv[2] = new Vector2(xStart, yStart);
					uv[3] = new Vector2(xEnd, yStart);
				}
				
				if ( mesh != null)
				{
					mesh.uv = uv;
				} 
				else 
				{
					Debug.LogError ("Can not update UVs because there is no mesh");
				}
			}

			private void UpdateVertices(Vector2 newSize)
			{
				Vector3[] verts = new Vector3[4];
				AULayer.Anchor anchor = layer.anchor;
				// Same corner layout as CreateMesh. For example, Center with size (4,2) gives
				// (-2,1), (2,1), (-2,-1), (2,-1), while TopLeft hangs the quad down and to the
				// right of the origin. Any other anchor leaves all four vertices at the origin.
				switch (anchor)
				{
					case AULayer.Anchor.Center:
						verts[0] = new Vector3 (- newSize.x / 2, newSize.y / 2, 0);
						verts[1] = new Vector3 (+ newSize.x / 2, newSize.y / 2, 0);
						verts[2] = new Vector3 (- newSize.x / 2, - newSize.y / 2, 0);
						verts[3] = new Vector3 (+ newSize.x / 2, - newSize.y / 2, 0);
						break;
					case AULayer.Anchor.BottomLeft:
						verts[0] = new Vector3 (0, newSize.y, 0);
						verts[1] = new Vector3 (+ newSize.x, newSize.y, 0);
						verts[2] = new Vector3 (0, 0, 0);
						verts[3] = new Vector3 (+ newSize.x, 0, 0);
						break;
					case AULayer.Anchor.TopLeft:
						verts[0] = new Vector3 (0, 0 , 0);
						verts[1] = new Vector3 (+ newSize.x, 0, 0);
						verts[2] = new Vector3 (0, - newSize.y, 0);
						verts[3] = new Vector3 (+ newSize.x, - newSize.y, 0);
						break;
					default:
						break;
				}

				if (mesh != null)
				{
					mesh.vertices = verts;
					// Bounds are recalculated before the layer is notified, so they already match
					// the new vertices when it is told.
					mesh.RecalculateBounds ();
					layer.OnVerticesUpdate ();
				}
			}

			private void CreateMesh (Vector2 textureSize) 
			{
				// The check reads the stored size, while the vertices below are built from the
				// argument; a rejected size keeps any current mesh.
				if (_size.x <= 0 || _size.y <= 0) {
					return;
				}

				Vector3[] verts = new Vector3[4];
				AULayer.Anchor anchor = layer.anchor;
				switch(anchor)
				{
					case AULayer.Anchor.Center:
						verts[0] = new Vector3 (- textureSize.x / 2, textureSize.y / 2, 0);
						verts[1] = new Vector3 (+ textureSize.x / 2, textureSize.y / 2, 0);
						verts[2] = new Vector3 (- textureSize.x / 2, - textureSize.y / 2, 0);
						verts[3] = new Vector3 (+ textureSize.x / 2, - textureSize.y / 2, 0);
						break;
					case AULayer.Anchor.BottomLeft:
						verts[0] = new Vector3 (0, textureSize.y, 0);
						verts[1] = new Vector3 (+ textureSize.x, textureSize.y, 0);
						verts[2] = new Vector3 (0, 0, 0);
						verts[3] = new Vector3 (+ textureSize.x, 0, 0);
						break;
					case AULayer.Anchor.TopLeft:
						verts[0] = new Vector3 (0, 0 , 0);
						verts[1] = new Vector3 (+ textureSize.x, 0, 0);
						verts[2] = new Vector3 (0, - textureSize.y, 0);
						verts[3] = new Vector3 (+ textureSize.x, - textureSize.y, 0);
						break;
					default:
						break;

				}
				// Two triangles that share the edge between vertices 1 and 2 cover the quad.
				int[] tris = { 0, 1, 2, 2, 1, 3 };
				// Normals point along -Z, toward a camera that looks down +Z at the quad.
				Vector3[] normals = new Vector3[]
		          {
			          new Vector3(0, 0, -1f),
			          new Vector3(0, 0, -1f),
			          new Vector3(0, 0, -1f),
			          new Vector3(0, 0, -1f)
			      };
				
				Color[] colors = new Color[]
		          {
			          Color.white,
			          Color.white,
			          Color.white,
			          Color.white
			      };
				Color c = Color.white;
				// Opacity is baked into the vertex colors when the mesh is built; UpdateVertices
				// leaves these colors alone.
				c.a = layer.worldOpacity;
				colors[0] = c;
				colors[1] = c;
				colors[2] = c;
				colors[3] = c;
					
				Mesh mesh = new Mesh();
				mesh.vertices = verts;
				mesh.triangles = tris;
				mesh.normals = normals;
				mesh.colors = colors;
				
				// At play, the old mesh is destroyed only after the new one is fully built.
				DestroyCurrentMesh();
				
				this.mesh = mesh;
				// A new mesh has no UVs, so map the full texture upright.
				UpdateUVs (0,0,1,1,false);
			}

			private void CreateMaterial (Texture tex) 
			{
				// The material takes the texture's name, or none for a null texture.
				Material mat = new Material(Shader.Find("ex2D/Alpha Blended"));
				mat.name = tex ? tex.name : string.Empty;
				mat.color = Color.white;
				mat.SetTexture("_MainTex", tex);
				
				// The new material is fully built before the old one is destroyed, and destruction
				// in play mode only removes the renderer's own instance.
				DestroyCurrentMaterial();
				
				this.material = mat;
				// The renderer is switched on whenever a texture is set, including a null texture.
				meshRenderer.enabled = true;
			}

			private void DestroyCurrentMesh () 
			{
				// In edit mode the shared mesh may be used by another plane, so it is not destroyed.
				if (Application.isPlaying && mesh) 
				{
					DestroyImmediate (mesh);
				}
			}

			private void DestroyCurrentMaterial() 
			{
				// Edit mode leaves the shared material untouched, following the same rule as the
				// mesh.
				if (Application.isPlaying && material) 
				{
					DestroyImmediate(material);
				}
			}		
		}
}
