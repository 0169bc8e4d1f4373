/*
 * Renders one quad for a layer, showing either a whole texture or one element of an atlas.
 * Assigning texture rebuilds the quad at the texture's pixel size with full-range UVs and a new or
 * reused material. SetImage and SetImageAtAtlasIndex instead rewrite the UVs and vertices from the
 * atlas element, creating the quad first when it is missing. The mesh and material accessors use
 * shared objects in edit mode and the renderer's own ones in play mode, and the corner layout
 * follows the layer's anchor. Old meshes and play-mode materials are destroyed when replaced and
 * when the component is destroyed.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[AddComponentMenu("Calmenia/AU Sprite")]
	public class AUSprite : MonoBehaviour
	{
		/// <summary>
		/// When set, image names are looked up on this atlas; assigning texture clears it, after
		/// which SetImage fails in play mode.
		/// </summary>
		[SerializeField] exAtlas _atlas;
		
		AULayer _layer;
		MeshFilter _meshFilter;
		MeshRenderer _meshRenderer;
		/// <summary>
		/// Either an atlas element name or, after texture is assigned, the texture's name; empty
		/// means no image.
		/// </summary>
		[SerializeField] string _imageName = string.Empty;
		
		public string imageName
		{
			get
			{
				return _imageName;
			}
		}
		
		public Texture texture
		{
			get
			{
				if (material)
					return material.mainTexture;
				
				return null;
			}
			// The atlas and name are cleared and the old mesh and material freed first, so
			// assigning null leaves the sprite empty.
			set
			{
				_imageName = string.Empty;
				_atlas = null;
				
				DestroyCurrentMesh();
				DestroyCurrentMaterial();
				
				if (!value)
					return;
				
				_imageName = value.name;
				Vector2 textureSize = new Vector2(value.width, value.height);
				CreateMesh(textureSize);
				
				if (!Application.isPlaying)
				{
					//We map the existing material of the image so that there is no case of extra materials.
					//This is necessary only in edit mode because in play, every image will have a material anyways. 
					Material existingMaterial = EditModeUtility.GetMaterialOfImage(value.name);
					
					if (existingMaterial)
					{
						material = existingMaterial;
						meshRenderer.enabled = true;
					}
					else
					{
						CreateMaterial(value);
					}
				}
				else
				{
					CreateMaterial(value);
				}
			}
		}
		
		AULayer layer
		{
			get
			{
				if (_layer)
					return _layer;
				
				return _layer = GetComponent<AULayer>();
			}
		}
		
		MeshFilter meshFilter
		{
			get
			{
				if (_meshFilter)
					return _meshFilter;
				
				return _meshFilter = GetComponent<MeshFilter>();
			}
		}
		
		MeshRenderer meshRenderer
		{
			get
			{
				if (_meshRenderer)
					return _meshRenderer;

				return _meshRenderer = GetComponent<MeshRenderer>();
			}
		}
		
		/// <summary>
		/// A play-mode mesh with no vertices is reported as null, so callers treat it as missing
		/// and build a new quad.
		/// </summary>
		Mesh mesh
		{
			get
			{
				if (!Application.isPlaying)
				{
					return meshFilter.sharedMesh;
				}
				else
				{
					if (meshFilter.mesh.vertices.Length > 0)//to suppress error
						return meshFilter.mesh;
					else
						return null;
				}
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
		
		Material material
		{
			get
			{
				if (!Application.isPlaying)
				{
					return meshRenderer.sharedMaterial;
				}
				else
				{
					return meshRenderer.material;
				}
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

		public bool SetImage (string targetImageName)
		{
			// If this name is already shown, nothing is done; an empty name clears the sprite
			// through texture.
			if (targetImageName == imageName)
				return true;
			
			if (targetImageName == string.Empty)
			{
				texture = null;
				return true;
			}
			
			if (Application.isPlaying)
			{
				if (!_atlas)
				{
					Debug.LogError("Can not set image to " + targetImageName + " because there is no atlas");
					return false;
				}
				
				if (SetImageOnCurrentAtlas(targetImageName))
					return true;
				
				Debug.LogError("Can not set image to " + targetImageName + " because it is not on current atlas " + _atlas.name);
				return false;
			}
			
			//We'll not do any edit mode searching stuff right now. 
			return false;
		}
		
		/// <summary>
		/// The name is set before CreateMissingMesh runs because that method looks the element up
		/// by _imageName. The UVs and vertex size then come from the element.
		/// </summary>
		public bool SetImageAtAtlasIndex (int atlasIndex)
		{
			if (!_atlas)
			{
				Debug.LogError("Can not set image at atlas index because there is no atlas");
				return false;
			}
			
			if (atlasIndex < 0 || atlasIndex >= _atlas.elements.Length)
			{
				Debug.LogError("Can not set image at atlas index bucause the index is out-of-range");
				return false;
			}
			
			exAtlas.Element element = _atlas.elements[atlasIndex];
	
			_imageName = element.name;
			
			if (!mesh)
				CreateMissingMesh();
	
			float xStart = element.coords.x;
			float yStart = element.coords.y;
			float xEnd = element.coords.xMax;
			float yEnd = element.coords.yMax;
			
			UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
			
			// A rotated element's trim rect is swapped: width 40 and height 100 give a quad 100
			// wide and 40 tall.
			if (element.rotated)
			{
				UpdateVertices(new Vector2(element.trimRect.height, element.trimRect.width));
			}
			else
			{
				UpdateVertices(new Vector2(element.trimRect.width, element.trimRect.height));
			}
			
			return true;
		}
		
		/// <summary>
		/// Resizes the quad to the layer's size in the anchor's current layout; the UVs are left
		/// unchanged.
		/// </summary>
		public void OnAnchorChanged ()
		{
			UpdateVertices(layer.size);
		}
		
		/// <summary>
		/// Rebuilds the quad when an image name was kept but the mesh is absent or empty.
		/// </summary>
		void Awake ()
		{
			if (imageName != string.Empty && !mesh)
				CreateMissingMesh();
		}
		
		void OnDestroy ()
		{
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}
		
		bool SetImageOnCurrentAtlas (string imgName)
		{
			if (!_atlas)
				return false;
			
			int atlasIndex = _atlas.GetIndexByName(imgName);
			
			if (atlasIndex == -1)
				return false;
			
			SetImageAtAtlasIndex(atlasIndex);
			
			return true;
		}
		
		/// <summary>
		/// The new quad is sized from the atlas element, swapped when rotated, or without an atlas
		/// from the material's main texture. With neither, no mesh is made.
		/// </summary>
		void CreateMissingMesh ()
		{
			if (_atlas)
			{	
				int atlasIndex = _atlas.GetIndexByName(_imageName);
				
				if (atlasIndex != -1)
				{
					Rect rect = _atlas.elements[atlasIndex].trimRect;
					Vector2 textureSize = _atlas.elements[atlasIndex].rotated ? new Vector2(rect.height, rect.width) : new Vector2(rect.width, rect.height);
					CreateMesh(textureSize);
				}
				else
				{
					Debug.LogError("AUSprite " + name + " don't work properly because " + imageName + " was not found on atlas " + _atlas.name);
				}
			}
			else if (material)
			{
				Vector2 textureSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh(textureSize);
			}
		}
		
		/// <summary>
		/// Vertices run top-left, top-right, bottom-left, bottom-right, and unrotated UVs follow
		/// that order. A rotated element is read a quarter turn round, so the quad's top edge
		/// samples the rectangle's right edge.
		/// </summary>
		void UpdateUVs (float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			Vector2[] uvs = new Vector2[4];
			
			if (rotated)
			{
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
			
			if (mesh)
			{
				mesh.uv = uvs;
			}
			else
			{
				Debug.LogError("Can not update UVs because there is no mesh");
			}
		}
		
		/// <summary>
		/// Only positions are rewritten: centered on the origin, growing right and up from
		/// BottomLeft, or right and down from TopLeft. Any other anchor leaves all four at the
		/// origin. Bounds are recalculated and the layer notified only when a mesh exists.
		/// </summary>
		void UpdateVertices (Vector2 newSize)
		{
			Vector3[] vertices = new Vector3[4];
			AULayer.Anchor anchor = layer.anchor;
			
			switch (anchor)
			{
				case AULayer.Anchor.Center:
				{
					vertices[0] = new Vector3(-newSize.x / 2, newSize.y / 2, 0);
					vertices[1] = new Vector3(newSize.x / 2, newSize.y / 2, 0);
					vertices[2] = new Vector3(-newSize.x / 2, -newSize.y / 2, 0);
					vertices[3] = new Vector3(newSize.x / 2, -newSize.y / 2, 0);
					break;
				}
				
				case AULayer.Anchor.BottomLeft:
				{
					vertices[0] = new Vector3(0, newSize.y, 0);
					vertices[1] = new Vector3(newSize.x, newSize.y, 0);
					vertices[2] = new Vector3(0, 0, 0);
					vertices[3] = new Vector3(newSize.x, 0, 0);
					break;
				}
				
				case AULayer.Anchor.TopLeft:
				{
					vertices[0] = new Vector3(0, 0, 0);
					vertices[1] = new Vector3(newSize.x, 0, 0);
					vertices[2] = new Vector3(0, -newSize.y, 0);
					vertices[3] = new Vector3(newSize.x, -newSize.y, 0);
					break;
				}
			}
			
			if (mesh)
			{
				mesh.vertices = vertices;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}
		
		public void ResetVerticesSize (Vector2 newSize)
		{
			UpdateVertices(newSize);
		}
		
		void CreateMesh (Vector2 textureSize)
		{
			Vector3[] vertices = new Vector3[4];
			AULayer.Anchor anchor = layer.anchor;
			
			switch (anchor)
			{
				case AULayer.Anchor.Center:
				{
					vertices[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0);
					vertices[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0);
					vertices[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0);
					vertices[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0);
					break;
				}
				
				case AULayer.Anchor.BottomLeft:
				{
					vertices[0] = new Vector3(0, textureSize.y, 0);
					vertices[1] = new Vector3(textureSize.x, textureSize.y, 0);
					vertices[2] = new Vector3(0, 0, 0);
					vertices[3] = new Vector3(textureSize.x, 0, 0);
					break;
				}
				
				case AULayer.Anchor.TopLeft:
				{
					vertices[0] = new Vector3(0, 0, 0);
					vertices[1] = new Vector3(textureSize.x, 0, 0);
					vertices[2] = new Vector3(0, -textureSize.y, 0);
					vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0);
					break;
				}
			}
			
			int[] triangles = new int[] { 0, 1, 2, 2, 1, 3 };
			
			Vector3[] normals = new Vector3[4];
			Vector3 normal = new Vector3(0, 0, -1);
			normals[0] = normal;
			normals[1] = normal;
			normals[2] = normal;
			normals[3] = normal;
			
			Color[] colors = new Color[4];
			// Alpha is the layer's world opacity at creation time; vertex colors are set nowhere
			// else in this class.
			Color color = new Color(1, 1, 1, layer.worldOpacity);
			colors[0] = color;
			colors[1] = color;
			colors[2] = color;
			colors[3] = color;
			
			Mesh m = new Mesh();
			m.vertices = vertices;
			m.triangles = triangles;
			m.normals = normals;
			m.colors = colors;

			// The old mesh must be destroyed before the assignment, because afterwards mesh
			// returns the new one.
			DestroyCurrentMesh();
			mesh = m;
			
			// Full 0..1 UVs are used when there is no atlas or the name is not on it, as after
			// assigning texture.
			if (_atlas)
			{
				int atlasIndex = _atlas.GetIndexByName(imageName);
				
				if (atlasIndex != -1)
				{
					exAtlas.Element element = _atlas.elements[atlasIndex];
					
					float xStart = element.coords.x;
					float yStart = element.coords.y;
					float xEnd = element.coords.xMax;
					float yEnd = element.coords.yMax;
					
					UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
				}
				else
				{
					UpdateUVs(0, 0, 1, 1, false);
				}
			}
			else
			{
				UpdateUVs(0, 0, 1, 1, false);
			}
		}
		
		/// <summary>
		/// Makes an alpha-blended material showing tex in white, destroying the previous one before
		/// assigning for the same reason as in CreateMesh.
		/// </summary>
		void CreateMaterial (Texture tex)
		{
			Material mat = new Material(Shader.Find("ex2D/Alpha Blended"));
			mat.name = tex.name;
			mat.color = Color.white;
			mat.SetTexture("_MainTex", tex);
			
			DestroyCurrentMaterial();
			material = mat;
			meshRenderer.enabled = true;
		}
		
		void DestroyCurrentMesh ()
		{
			if (mesh)
				DestroyImmediate(mesh);
		}
		
		/// <summary>
		/// In edit mode the material may be one reused from EditModeUtility, so it is not destroyed
		/// there.
		/// </summary>
		void DestroyCurrentMaterial ()
		{
			if (Application.isPlaying)
			{
				if (material)
					DestroyImmediate(material);
			}
		}
	}
}
