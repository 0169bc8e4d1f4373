/*
 * Draws an image on one four-vertex quad whose positions follow the AULayer anchor and whose UVs
 * come from a whole texture or from one exAtlas element. The texture setter and the atlas methods
 * all end in CreateMesh or in UpdateUVs and UpdateVertices. The image name and atlas are
 * serialized so that Awake can rebuild a missing mesh. Because the component also runs in edit
 * mode, the mesh and material properties use shared assets in the editor and per-renderer
 * instances in play mode, and materials are destroyed only in play mode.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[AddComponentMenu("Calmenia/AU Sprite")]
	public class AUSprite : MonoBehaviour
	{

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
				else
					return null;
			}
			set
			{
				// Clearing the atlas makes CreateMesh give the new quad full 0–1 UVs. Assigning
				// null leaves the sprite with no mesh and no material.
				_imageName = string.Empty;
				_atlas = null;
				
				DestroyCurrentMesh();
				DestroyCurrentMaterial();
				
				if (!value)
					return;
				
				_imageName = value.name;
				// The quad is sized to the texture in pixels; e.g. a 256×128 texture gives a
				// 256×128 quad placed by the layer anchor.
				CreateMesh(new Vector2(value.width, value.height));
				
				if (!Application.isPlaying)
				{
					// In the editor, an existing material for the image is reused when
					// EditModeUtility finds one; only otherwise is a new one created.
					Material mat = EditModeUtility.GetMaterialOfImage(value.name);
					if (mat)
					{
						material = mat;
						meshRenderer.enabled = true;
					}
					else
					{
						CreateMaterial(value );
					}
				}
				else
				{
					CreateMaterial(value );
				}
				
			}
		}
		
		//  Properties
		AULayer layer
		{
			get
			{
				if (_layer)
					return _layer;
				else
					return _layer = GetComponent<AULayer>();
			}
		}
		MeshFilter meshFilter
		{
			get 
			{
				if (_meshFilter)
					return _meshFilter;
				else
					return _meshFilter = GetComponent<MeshFilter>();
			}
		}
		MeshRenderer meshRenderer
		{
			get 
			{
				if (_meshRenderer)
					return _meshRenderer;
				else
					return _meshRenderer= GetComponent<MeshRenderer>();
			}
		}
		Mesh mesh
		{
			get 
			{
				// Outside play mode the shared mesh is used so the editor does not instantiate
				// copies. In play mode a mesh with no vertices is reported as null, so the !mesh
				// checks treat an empty mesh as missing.
				if (!Application.isPlaying)
					return meshFilter.sharedMesh;
				return (meshFilter.mesh.vertices.Length > 0) ? meshFilter.mesh : null;
			}
			set 
			{
				if (!Application.isPlaying)
					meshFilter.sharedMesh = value;
				else
					meshFilter.mesh = value;
			}
		}
		Material material
		{
			get 
			{
				// Play mode reads the renderer's own material instance and the editor reads the
				// shared one; DestroyCurrentMaterial relies on this split.
				return (Application.isPlaying) ? meshRenderer.material : meshRenderer.sharedMaterial; 
			}
			set 
			{			
				
				if (!Application.isPlaying)
					meshRenderer.sharedMaterial = value;
				else
					meshRenderer.material = value;
			}
		}


		// Fields
		[SerializeField]
		private string _imageName =  string.Empty;
		[SerializeField]
		private exAtlas _atlas;
		private AULayer _layer;
		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;


		// Methods
		public bool SetImage(string targetImageName)
		{
			// Asking for the current name again succeeds without doing anything.
			if (targetImageName == imageName)
				return true;
			
			if (targetImageName == string.Empty)
			{
				// This clears the sprite through the texture setter, which also drops the atlas.
				texture = null;
				return true;
			}
			
			// A new non-empty name can be set only in play mode and only from the current atlas;
			// in the editor this returns false and changes nothing.
			if (Application.isPlaying)
			{
				if (!_atlas)
				{
					Debug.LogError("Can not set image to " + targetImageName + " because there is no atlas" );
					return false;
				}
				
				if (SetImageOnCurrentAtlas(targetImageName))
					return true;
				else
				{
					Debug.LogError("Can not set image to " + targetImageName + " because it is not on current atlas " + _atlas.name);
					return false;
				}
			}
			
			return false;
		}
		
		public bool SetImageAtAtlasIndex(int atlasIndex)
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
			
			// The name is stored before CreateMissingMesh because that method looks up the element
			// by _imageName.
			_imageName = _atlas.elements[atlasIndex].name;
			if (!mesh)
			{
				CreateMissingMesh();
			}
			
			exAtlas.Element element = _atlas.elements[atlasIndex];
			
			_imageName = element.name;
			
			float xStart = element.coords.x;
			float yStart = element.coords.y;
			float xEnd = element.coords.xMax;
			float yEnd = element.coords.yMax;
			
			// Atlas coords are used directly as UVs. A rotated element has its trimmed width and
			// height swapped, so a 64×32 trim rect stored rotated yields a 32×64 quad.
			UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
			if (!element.rotated)
				UpdateVertices( new Vector2( element.trimRect.width, element.trimRect.height) );
			else
				UpdateVertices( new Vector2( element.trimRect.height, element.trimRect.width ) );
			
			return true;
		}
		
		public void OnAnchorChanged()
		{
			// Rebuilds the positions for the current anchor at layer.size and leaves the UVs as
			// they are.
			UpdateVertices( layer.size );
		}
		
		//  Unity Messages
		void Awake()
		{
			// Restores the geometry when a serialized image name exists but the mesh getter
			// reports no usable mesh.
			if ( imageName != string.Empty && !mesh )
			{
				CreateMissingMesh();
			}
		}
		
		void OnDestroy()
		{
			// Both the mesh and the material are torn down with the component, though the material
			// only in play mode.
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}
		
		private bool SetImageOnCurrentAtlas(string imgName)
		{
			if (!_atlas)
				return false;
			int atlasIndex = _atlas.GetIndexByName(imgName);
			if (atlasIndex == -1)
				return false;
			// The index was just found, so the range check inside SetImageAtAtlasIndex passes and
			// its result is not needed.
			SetImageAtAtlasIndex(atlasIndex);
			return true;
		}
		
		private void CreateMissingMesh()
		{
			// Prefers the atlas element's trim size, swapped when rotated. Without an atlas it
			// falls back to the current material's texture size, and with neither nothing is
			// built.
			if (_atlas)
			{
				int atlasIndex = _atlas.GetIndexByName(_imageName);
				if (atlasIndex != -1)
				{
					Rect rect = _atlas.elements [atlasIndex].trimRect;
					CreateMesh( _atlas.elements [atlasIndex].rotated ? new Vector2(rect.height, rect.width ) : new Vector2(rect.width, rect.height ) );
				}
				else
				{
					Debug.LogError("AUSprite " + this.name + " don't work properly because " + imageName + " was not found on atlas " + _atlas.name);
				}
			}
			else if (material)
			{
				Vector2 texSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh( texSize );
			}
		}
		
		// NOTE: The vertex index is depending on the anchor, the vertices are created counter-clockwisely starting from vertex 0
		private void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			// For every anchor the vertices are 0 top-left, 1 top-right, 2 bottom-left and 3
			// bottom-right, so the unrotated case maps yEnd to the top row. A rotated element is
			// read a quarter turn round, with vertex 0 taking (xEnd, yEnd) and vertex 3 taking
			// (xStart, yStart).
			Vector2[] uvs = new Vector2[4];
			if (rotated == false)
			{
				uvs[0] = new Vector2(xStart, yEnd);
				uvs[1] = new Vector2(xEnd, yEnd);
				uvs[2] = new Vector2(xStart, yStart);
				uvs[3] = new Vector2(xEnd, yStart);
			}
			else
			{
				uvs[0] = new Vector2(xEnd, yEnd);
				uvs[1] = new Vector2(xEnd, yStart);
				uvs[2] = new Vector2(xStart, yEnd);
				uvs[3] = new Vector2(xStart, yStart);
			}

			if (mesh)
				mesh.uv = uvs;
			else
				Debug.LogError("Can not update UVs because there is no mesh");
		}
		
		// Update vertex positions, size is in pixels
		private void UpdateVertices(Vector2 newSize)
		{
			Vector3[] vertices = new Vector3[4];
			// Any anchor other than these three leaves every vertex at the origin.
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				vertices[0] = new Vector3( -newSize.x/2f, newSize.y/2f, 0);
				vertices[1] = new Vector3( newSize.x/2f, newSize.y/2f, 0);
				vertices[2] = new Vector3( -newSize.x/2f, -newSize.y/2f, 0);
				vertices[3] = new Vector3( newSize.x/2f, -newSize.y/2f, 0);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0        , newSize.y, 0);
				vertices[1] = new Vector3(newSize.x, newSize.y, 0);
				vertices[2] = new Vector3(0        , 0        , 0);
				vertices[3] = new Vector3(newSize.x, 0        , 0);
				break;
			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0        , 0         , 0);
				vertices[1] = new Vector3(newSize.x, 0         , 0);
				vertices[2] = new Vector3(0        , -newSize.y, 0);
				vertices[3] = new Vector3(newSize.x, -newSize.y, 0);
				break;
			}
				
			// Without a mesh nothing is written and the layer is not told. With a mesh, the bounds
			// are recomputed before the layer is notified so they match the new positions.
			if (mesh)
			{
				mesh.vertices = vertices;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}
		
		public void ResetVerticesSize(Vector2 newSize)
		{
			// Only the positions change; the UVs stay as they are.
			UpdateVertices(newSize);
		}
		
		private void CreateMesh(Vector2 textureSize)
		{
			Vector3[] vertices = new Vector3[4];
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				vertices[0] = new Vector3( -textureSize.x/2f, textureSize.y/2f, 0);
				vertices[1] = new Vector3( textureSize.x/2f, textureSize.y/2f, 0);
				vertices[2] = new Vector3( -textureSize.x/2f, -textureSize.y/2f, 0);
				vertices[3] = new Vector3( textureSize.x/2f, -textureSize.y/2f, 0);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0            , textureSize.y, 0);
				vertices[1] = new Vector3(textureSize.x, textureSize.y, 0);
				vertices[2] = new Vector3(0            , 0            , 0);
				vertices[3] = new Vector3(textureSize.x, 0            , 0);
				break;
			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0            , 0             , 0);
				vertices[1] = new Vector3(textureSize.x, 0             , 0);
				vertices[2] = new Vector3(0            , -textureSize.y, 0);
				vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0);
				break;
			}
			
			// The two triangles share the edge from vertex 1 to vertex 2: 0-1-2 covers the
			// upper-left half and 2-1-3 the lower-right half.
			int[] triangles = new int[] {0, 1, 2, 2, 1, 3};
			
			Vector3[] normals = new Vector3[4];
			normals[0] = normals[1] = normals[2] = normals[3] = new Vector3(0, 0, -1);
			
			Color[] colors = new Color[4];
			Color color = Color.white;
			// Vertex colors are white with the layer's world opacity as alpha, set once here when
			// the mesh is created.
			color.a = layer.worldOpacity;
			colors[0] = colors[1] = colors[2] = colors[3] = color;
			
			Mesh newMesh = new Mesh();
			newMesh.vertices = vertices;
			newMesh.triangles = triangles;
			newMesh.normals = normals;
			newMesh.colors = colors;
			
			// The old mesh is destroyed just before the new one takes its place.
			DestroyCurrentMesh();
			mesh = newMesh;
			
			// The UVs use the atlas element when the name is found, and otherwise the whole
			// texture.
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
		
		private void CreateMaterial(Texture tex)
		{
			// Builds a fresh material on the ex2D alpha-blended shader, named after the texture
			// and tinted white so the texture shows unchanged.
			Material mat = new Material(Shader.Find("ex2D/Alpha Blended" ) );
			mat.name = tex.name;
			mat.color = Color.white;
			mat.SetTexture("_MainTex", tex);
			
			DestroyCurrentMaterial();
			
			material = mat;
			// The renderer is enabled whenever a material is assigned here.
			meshRenderer.enabled = true;
		}
		
		private void DestroyCurrentMesh()
		{
			if (mesh)
				DestroyImmediate(mesh);
		}
		
		private void DestroyCurrentMaterial()
		{
			// In the editor the material is a shared asset, so it is left alone.
			if (Application.isPlaying && material)
				DestroyImmediate(material);
		}
		
	}
}
