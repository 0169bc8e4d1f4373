/*
 * Draws a single textured quad for an AULayer, taking the picture either from a whole texture or
 * from a named element of an exAtlas. Mesh and material go through properties that use shared
 * assets in edit mode and per-instance copies while playing. CreateMesh builds the quad's vertices
 * from the layer's anchor, then sets UVs either from the atlas element matching imageName or to
 * the full 0–1 range. SetImage and SetImageAtAtlasIndex later rewrite the UVs and vertex positions
 * of the existing mesh. Every vertex rewrite on a present mesh notifies the layer through
 * OnVerticesUpdate, and the mesh and material are destroyed before being replaced.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid {
	[AddComponentMenu("Calmenia/AU Sprite")]
	[RequireComponent(typeof (AULayer), typeof (MeshRenderer), typeof (MeshFilter))]
	[ExecuteInEditMode]
	public class AUSprite : MonoBehaviour {
		/*
		 * Index
		 * 
		 * private properties
		 * event functions
		 * public functions
		 * 
		 */
		[SerializeField]
		private string		_imageName = string.Empty;		// for display
		/// <summary>
		/// When set, image names are resolved to this atlas's elements for UVs and quad size.
		/// </summary>
		[SerializeField]
		private exAtlas		_atlas;

		/// <summary>
		/// Cached components, filled in by the lazy properties below.
		/// </summary>
		private AULayer				_layer;
		private MeshFilter			_meshFilter;
		private MeshRenderer		_meshRenderer;

		/*
		 * Public interface
		 */
		public string imageName {
			get { return _imageName; }
		}
		
		/*
		 * 	exAtlas compatiability
		 */
		public Texture texture {
			get {
				if (material) {
					return material.mainTexture;
				}

				return null;
			}
			set {
				// Assigning a texture drops the atlas, so a later SetImage while playing logs "no
				// atlas" and fails until an atlas is set again.
				_imageName = string.Empty;
				_atlas = null;

				DestroyCurrentMesh ();
				DestroyCurrentMaterial ();

				// A null texture leaves the sprite with neither mesh nor material.
				if (!value) {
					return;
				}

				_imageName = value.name;

				// The quad takes the texture's pixel size, and because the atlas was just cleared
				// it gets full 0–1 UVs.
				CreateMesh (new Vector2 (value.width, value.height));

	            if ( !Application.isPlaying ) {
	                // In edit mode a shared material found for the image name is reused, and a new
	                // material is created only when none is found.
	                Material sharedMaterial = EditModeUtility.GetMaterialOfImage ( value.name );
	                if ( sharedMaterial ) {
	                    material = sharedMaterial;
						meshRenderer.enabled = true;
	                } else {
						CreateMaterial (value);
	                }
	            } else {
					CreateMaterial (value);
	            }

			}
		}

		private AULayer layer {
			get {
				// Unity's bool conversion treats a destroyed component as false, so a stale cache
				// is fetched again.
				if (_layer) {
					return _layer;
				} else {
					return _layer = GetComponent<AULayer> ();
				}
			}
		}

		private MeshFilter meshFilter
		{
			get {
				if (_meshFilter) {
					return _meshFilter;
				} else {
					return _meshFilter = GetComponent<MeshFilter> ();
				}
			}
		}

		private MeshRenderer		meshRenderer {
			get {
				if (_meshRenderer) {
					return _meshRenderer;
				} else {
					return _meshRenderer = GetComponent<MeshRenderer> ();
				}
			}
		}

		private Mesh mesh {
			get {
	            if (!Application.isPlaying) {
					return meshFilter.sharedMesh;
	            } else {
					// In play mode the filter's mesh getter can yield an empty per-instance mesh,
					// so a mesh with no vertices is reported as null and callers build a real one.
					return (meshFilter.mesh.vertices.Length > 0) ? meshFilter.mesh : null;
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
					// In play mode the renderer's material getter returns a per-instance copy, so
					// edits stay on this sprite.
					return meshRenderer.material;
	            }
			}
			
			set {
	            if ( !Application.isPlaying ) {		
					meshRenderer.sharedMaterial = value;
	            } else {
					meshRenderer.material = value;
	            }
			}
		}
		
		/// <summary>
		/// An unchanged name succeeds with no work, and an empty name clears the sprite through the
		/// texture setter. While playing, a name is looked up only in the current atlas; in edit
		/// mode a non-empty new name just returns false.
		/// </summary>
		public bool SetImage ( string targetImageName ) {
			if (targetImageName == imageName) {
				return true;
			}

			if (targetImageName == string.Empty) {
				texture = null;
				return true;
			}

			if (Application.isPlaying) {
				// Check if has atlas
				if (!_atlas) {
					UnityEngine.Debug.LogError ("Can not set image to " + targetImageName + " because there is no atlas");
					return false;
				}

				if (SetImageOnCurrentAtlas (targetImageName)) {
					return true;
				}

				UnityEngine.Debug.LogError ("Can not set image to " + targetImageName + " because it is not on current atlas " + _atlas.name);
				return false;
			}

			return false;
		}
		
		/// <summary>
		/// Retargets the quad to one atlas element, returning false with an error log when there is
		/// no atlas or the index is outside 0..elements.Length−1.
		/// </summary>
		public bool SetImageAtAtlasIndex ( int atlasIndex ) {
			// Check if has atlas
			if (!_atlas) {
				UnityEngine.Debug.LogError ("Can not set image at atlas index because there is no atlas");
				return false;
			}
			
			// Check if atlas index is valid
			if (atlasIndex < 0 || atlasIndex >= _atlas.elements.Length) {
				UnityEngine.Debug.LogError ("Can not set image at atlas index bucause the index is out-of-range");
				return false;
			}
			
			// Check if have mesh
			_imageName = _atlas.elements [atlasIndex].name;
			// Runs after _imageName is set, because CreateMissingMesh sizes the new quad from the
			// element with that name.
			if (!mesh) {
				CreateMissingMesh ();
			}
			
			// ok now we can do the main work
			exAtlas.Element element = _atlas.elements [atlasIndex];
			
			_imageName = element.name;
			
			// The element's coords rectangle is used directly as the UV range, from (x, y) to
			// (xMax, yMax).
			float xStart = element.coords.x;
			float yStart = element.coords.y;
			float xEnd = element.coords.xMax;
			float yEnd = element.coords.yMax;
			
			UpdateUVs (xStart, yStart, xEnd, yEnd, element.rotated);
			
			// Rotated elements store their trim rectangle turned, so its sides are swapped: a
			// 64×32 trimRect gives a 32×64 quad.
			if (element.rotated) {
				UpdateVertices (new Vector2 (element.trimRect.height, element.trimRect.width));
			} else {
				UpdateVertices (new Vector2 (element.trimRect.width, element.trimRect.height));
			}
			
			return true;
		}

		/// <summary>
		/// Rebuilds the corners from the layer's own size rather than the image's size, for the
		/// layer's new anchor.
		/// </summary>
		public void OnAnchorChanged () {
			UpdateVertices (layer.size);
		}

		private void Awake () {
			// Rebuilds the mesh for a serialized image name whose mesh is absent on load.
			if (imageName != string.Empty && !mesh) {
				CreateMissingMesh ();
			}
		}
		
		private void OnDestroy () {
			DestroyCurrentMesh ();
			DestroyCurrentMaterial ();
		}

		private bool SetImageOnCurrentAtlas (string imgName) {
			if (!_atlas) {
				return false;
			}

			int index = _atlas.GetIndexByName (imgName);

			if (index == -1) {
				return false;
			}

			SetImageAtAtlasIndex (index);
			return true;
		}

		private void CreateMissingMesh ()
		{
			if (_atlas) {
				int index = _atlas.GetIndexByName (_imageName);
				if (index !=-1) {
					Rect r = _atlas.elements [index].trimRect;
					
					CreateMesh (_atlas.elements [index].rotated ? new Vector2 (r.height, r.width) : new Vector2 (r.width, r.height));
				} else {
					Debug.LogError ("AUSprite " + name + " don't work properly because " + imageName + " was not found on atlas " + _atlas.name);
				}
			} else {
				// Without an atlas the quad is sized from the current material's texture; with no
				// material, no mesh is made.
				if (material) {
					Vector2 size = new Vector2 (material.mainTexture.width, material.mainTexture.height);
					CreateMesh (size);
				}
			}
		}
		
		/// <summary>
		/// UV slots follow the vertex order used by CreateMesh: top-left, top-right, bottom-left,
		/// bottom-right. For a rotated element the UVs are turned a quarter so the stored sideways
		/// image shows upright.
		/// </summary>
		private void UpdateUVs (float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			Vector2[] uvs = new Vector2[4];
			
			// swap uvs if the element has rotated flag enabled
			if (rotated) {
				uvs [0] = new Vector2 (xEnd, yEnd);
				uvs [1] = new Vector2 (xEnd, yStart);
				uvs [2] = new Vector2 (xStart, yEnd);
				uvs [3] = new Vector2 (xStart, yStart);
			} else {
				uvs [0] = new Vector2 (xStart, yEnd);
				uvs [1] = new Vector2 (xEnd, yEnd);
				uvs [2] = new Vector2 (xStart, yStart);
				uvs [3] = new Vector2 (xEnd, yStart);
			}
			
			if (mesh) {
				mesh.uv = uvs;
			} else {
				Debug.LogError ("Can not update UVs because there is no mesh");
			}

		}
		
		/// <summary>
		/// Center anchor places the quad around the origin, BottomLeft extends it up and right, and
		/// TopLeft extends it right and down. Example: Center with 100×50 gives x ±50 and y ±25.
		/// Any other anchor leaves all four corners at zero.
		/// </summary>
		private void UpdateVertices (Vector2 newSize)
		{
			// create vertices
			Vector3[] vertices = new Vector3[4];

			switch (layer.anchor) {
			case AULayer.Anchor.Center:
				vertices [0] = new Vector3 (-newSize.x / 2.0f, newSize.y / 2.0f, 0.0f);
				vertices [1] = new Vector3 (newSize.x / 2.0f, newSize.y / 2.0f, 0.0f);
				vertices [2] = new Vector3 (-newSize.x / 2.0f, -newSize.y / 2.0f, 0.0f);
				vertices [3] = new Vector3 (newSize.x / 2.0f, -newSize.y / 2.0f, 0.0f);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices [0] = new Vector3 (0.0f, newSize.y, 0.0f);
				vertices [1] = new Vector3 (newSize.x, newSize.y, 0.0f);
				vertices [2] = new Vector3 (0.0f, 0.0f, 0.0f);
				vertices [3] = new Vector3 (newSize.x, 0.0f, 0.0f);
				break;
			case AULayer.Anchor.TopLeft:
				vertices [0] = new Vector3 (0.0f, 0.0f, 0.0f);
				vertices [1] = new Vector3 (newSize.x, 0.0f, 0.0f);
				vertices [2] = new Vector3 (0.0f, -newSize.y, 0.0f);
				vertices [3] = new Vector3 (newSize.x, -newSize.y, 0.0f);
				break;
			default:
				break;
			}


			// Without a mesh, nothing is written and the layer is not notified.
			if (mesh) {
				mesh.vertices = vertices;
				mesh.RecalculateBounds ();

				layer.OnVerticesUpdate ();
			}
		}

		public void ResetVerticesSize (Vector2 newSize) {
			UpdateVertices (newSize);
		}

		/// <summary>
		/// Builds a fresh quad as two triangles, (0,1,2) and (2,1,3), over the same four corners as
		/// UpdateVertices. Every normal faces −z, and the vertex colors are white with the layer's
		/// world opacity as alpha. The old mesh is destroyed only after the new one is built, and
		/// UVs are set after the new mesh is assigned, because UpdateUVs writes through the mesh
		/// property.
		/// </summary>
		private void CreateMesh (Vector2 textureSize)
		{

			// create vertices
			Vector3[] vertices = new Vector3[4];

			switch (layer.anchor) {
			case AULayer.Anchor.Center:
				vertices [0] = new Vector3 (-textureSize.x / 2.0f, textureSize.y / 2.0f, 0.0f);
				vertices [1] = new Vector3 (textureSize.x / 2.0f, textureSize.y / 2.0f, 0.0f);
				vertices [2] = new Vector3 (-textureSize.x / 2.0f, -textureSize.y / 2.0f, 0.0f);
				vertices [3] = new Vector3 (textureSize.x / 2.0f, -textureSize.y / 2.0f, 0.0f);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices [0] = new Vector3 (0.0f, textureSize.y, 0.0f);
				vertices [1] = new Vector3 (textureSize.x, textureSize.y, 0.0f);
				vertices [2] = new Vector3 (0.0f, 0.0f, 0.0f);
				vertices [3] = new Vector3 (textureSize.x, 0.0f, 0.0f);
				break;
			case AULayer.Anchor.TopLeft:
				vertices [0] = new Vector3 (0.0f, 0.0f, 0.0f);
				vertices [1] = new Vector3 (textureSize.x, 0.0f, 0.0f);
				vertices [2] = new Vector3 (0.0f, -textureSize.y, 0.0f);
				vertices [3] = new Vector3 (textureSize.x, -textureSize.y, 0.0f);
				break;
			default:
				break;
			}
			
			// create triangles
			int[] triangles = new int[6] { 0, 1, 2, 2, 1, 3 };
			
			Vector3 normalVector = new Vector3 (0.0f, 0.0f, -1.0f);
			Vector3[] normals = new Vector3[4];
			normals [0] = normalVector;
			normals [1] = normalVector;
			normals [2] = normalVector;
			normals [3] = normalVector;
			
			Color[] colors = new Color[4];
			Color defaultColor = Color.white;
			defaultColor.a = layer.worldOpacity;

			colors [0] = defaultColor;
			colors [1] = defaultColor;
			colors [2] = defaultColor;
			colors [3] = defaultColor;
			
			//Set the mesh property
			Mesh m = new Mesh ();
			m.vertices = vertices;
			m.triangles = triangles;
			m.normals = normals;
			m.colors = colors;
			
			DestroyCurrentMesh ();
			
			mesh = m;
			
			if (_atlas) {
				int index = _atlas.GetIndexByName (imageName);

				if (index != -1) {
					exAtlas.Element element = _atlas.elements [index];

					float xStart = element.coords.x;
					float yStart = element.coords.y;
					float xEnd = element.coords.xMax;
					float yEnd = element.coords.yMax;
					UpdateUVs (xStart, yStart, xEnd, yEnd, element.rotated);
				} else {
					// A name missing from the atlas falls back to the full texture range without
					// logging.
					UpdateUVs (0.0f, 0.0f, 1.0f, 1.0f, false);
				}
			} else {
				// set UV
				UpdateUVs (0.0f, 0.0f, 1.0f, 1.0f, false);
			}
		}
		
		private void CreateMaterial ( Texture tex ) {
			// The material uses the shader found under that name, with a white tint and the
			// texture as _MainTex.
			Material material = new Material (Shader.Find ("ex2D/Alpha Blended"));
			material.name = tex.name;
			
			// Then let's set some properties
			material.color = Color.white;
			material.SetTexture ("_MainTex", tex);
			
			// Destroy previous material if exist, then assign it to the mesh renderer
			DestroyCurrentMaterial ();
			
			this.material = material;

			meshRenderer.enabled = true;
		}
		
		// Utility methods to safe destroy resources
		private void DestroyCurrentMesh () {
			// In edit mode this destroys the filter's shared mesh.
			if (mesh)
				DestroyImmediate (mesh);
		}
		
		private void DestroyCurrentMaterial () {
			// Edit-mode materials may be shared assets found through EditModeUtility, so they are
			// destroyed only while playing.
			if (Application.isPlaying)
				if (material)
					DestroyImmediate (material);
		}
	}
}
