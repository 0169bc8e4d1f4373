using System;
using UnityEngine;

namespace Calmenia.BookEngine.Abc
{
	/// <summary>
	/// Class <c>AUSprite</c> is an image displayer, which can use a resource from atlas or non-atlas.
	/// </summary>
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode()]
	[AddComponentMenu("Calmenia/AU Sprite")]
	public class AUSprite : MonoBehaviour
	{
		/// <summary>
		/// Gets the image name.
		/// </summary>
		/// <value>
		/// The name of the image.
		/// </value>
		public string imageName
		{
			get
			{
				return _imageName;
			}
		}
		
		[SerializeField]
		string _imageName = string.Empty;
		
#region Instance fields
		
		/// <summary>
		/// Contains the atlas instance. It will be NULL or None if this instance is on non-atlas mode.
		/// </summary>
		[SerializeField]
		exAtlas _atlas;
		
		AULayer			_layer;
		MeshFilter		_meshFilter;
		MeshRenderer	_meshRenderer;
#endregion
		
#region Instance properties
		
		/// <summary>
		/// Gets or sets the texture.
		/// The default image, if we are not on atlas mode.
		/// </summary>
		/// <value>
		/// The texture.
		/// </value>
		public Texture texture
        {
            get
            {
                if (material)
                    return material.mainTexture;
                else
                    return null;
            }
            // Assigning a texture switches to non-atlas mode: the name and atlas are cleared and
            // the old mesh and material are released before the new quad is sized to the texture's
            // pixel width and height.
            set
            {
                _imageName = string.Empty;
                _atlas = null;

                // Destroy current mesh if any
                DestroyCurrentMesh();

                // Destroy current material if any
                DestroyCurrentMaterial();

                // If texture was set
                if (value)
                {
                    _imageName = value.name;

                    // Create new mesh on runtime or edit texture
                    CreateMesh(new Vector2(value.width, value.height));

                    // If is on edit mode
                    if (!Application.isPlaying)
                    {
                        // If there is already an atlas that contains that texture
                        Material targetMaterial = EditModeUtility.GetMaterialOfImage(value.name);
                        if (targetMaterial)
                        {
                            material = targetMaterial;
                            meshRenderer.enabled = true;
                        }
                        // Else create new material on edit time
                        else
                            CreateMaterial(value);
                    }

                    // Else create material on runtime
                    else
                        CreateMaterial(value);
                }
            }
        }
		
		AULayer layer
		{
			get
			{
				if(_layer)
					return _layer;
				
				return _layer = GetComponent <AULayer>();
			}
		}
		
		MeshFilter meshFilter
		{
			get
			{
				if(_meshFilter)
					return _meshFilter;
				
				return _meshFilter = GetComponent <MeshFilter>();
			}
		}
		
		MeshRenderer meshRenderer
		{
			get
			{
				if(_meshRenderer)
					return _meshRenderer;
				
				return _meshRenderer = GetComponent <MeshRenderer>();
			}
		}
		
		Mesh mesh
		{
			get
			{
				// In edit mode the shared mesh is used so that no per-instance copy is created. In
				// play mode a mesh with no vertices is reported as null, which callers treat as
				// "no mesh yet".
				if(!Application.isPlaying)
					return meshFilter.sharedMesh;

				Mesh m = meshFilter.mesh;
					
				if(m.vertices.Length > 0)
					return m;

				return null;
			}
			set
			{
				if(!Application.isPlaying)
					meshFilter.sharedMesh = value;
				else meshFilter.mesh = value;
			}
		}
		
		Material material
		{
			get
			{
				// In play mode, reading material gives this renderer its own copy, and
				// DestroyCurrentMaterial later destroys that copy.
				if(!Application.isPlaying)
					return meshRenderer.sharedMaterial;
				
				return meshRenderer.material;
			}
			set
			{
				if(!Application.isPlaying)
					meshRenderer.sharedMaterial = value;
				else meshRenderer.material = value;
			}
		}
#endregion
		
#region Public methods
		
		/// <summary>
		/// Sets the image. If <c>targetImageName</c> is empty, the Mesh will be removed.
		/// </summary>
		/// <returns>
		/// Returns true when the image was set, otherwise false.
		/// </returns>
		/// <param name='targetImageName'>
		/// Image name.
		/// </param>
		public bool SetImage(string targetImageName)
		{
			// A name equal to the current one returns true without checking that a mesh exists. An
			// empty name clears the image. Outside play mode nothing is loaded and the method
			// returns false.
			if(targetImageName == imageName)
				return true;
			
			else if(targetImageName == string.Empty)
			{
				texture = null;
				return true;
			}
			
			else if(Application.isPlaying)
			{
				// If there is no atlas, then there is nothing to set image to
				if(!_atlas)
				{
					Debug.LogError("Can not set image to " + targetImageName + " because there is no atlas");
					return false;
				}
				
				// Test on current atlas
				else if(SetImageOnCurrentAtlas(targetImageName))
					return true;
				
				else
				{
					Debug.LogError("Can not set image to " + targetImageName + " because it is not on current atlas " + _atlas.name);
					return false;
				}
			}
			
			else return false;
		}
		
		/// <summary>
		/// Sets the image at atlas index.
		/// </summary>
		/// <returns>
		/// True if image was set, otherwise false.
		/// </returns>
		/// <param name='atlasIndex'>
		/// Target Atlas index.
		/// </param>
		public bool SetImageAtAtlasIndex(int atlasIndex)
		{
			// Validate if there is an Atlas
			if(!_atlas)
			{
				Debug.LogError("Can not set image at atlas index because there is no atlas");
				return false;
			}

			// Validate if the atlas index is out-of-range
			if(atlasIndex < 0 || atlasIndex >= _atlas.elements.Length)
			{
				Debug.LogError("Can not set image at atlas index bucause the index is out-of-range");
				return false;
			}
			
			// WARNING: If there is no mesh, the UV will be created at the end of this function
			_imageName = _atlas.elements[atlasIndex].name;
			if(mesh == null)
				CreateMissingMesh();
		
			
			exAtlas.Element element = _atlas.elements[atlasIndex];
			
			// Update image name
			_imageName	= element.name;
			
			// Gets Texture Cordinates
			float xStart = element.coords.x;
			float yStart = element.coords.y;
			float xEnd	 = element.coords.xMax;
			float yEnd   = element.coords.yMax;
			UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
			
			// Rotated atlas elements are stored sideways, so the trimmed width and height are
			// swapped to give the on-screen size. For example, a 40x100 trim becomes a 100x40
			// quad.
			if(element.rotated)
				UpdateVertices(new Vector2(element.trimRect.height, element.trimRect.width));
			else UpdateVertices(new Vector2(element.trimRect.width, element.trimRect.height));
			
			return true;
		}
		
		/// <summary>
		/// Refreshs mesh vertices. This function should be called when the parent component changes size.
		/// </summary>
		public void OnAnchorChanged()
		{
			UpdateVertices(layer.size);
		}
		
#endregion
		
#region Monobehaviour methods
		
		/// <summary>
		/// If we are on runtime and the image is already set, then we need to create missing MeshFilter component, since it's not retained through serialization as instance field.
		/// </summary>
		void Awake()
		{
			// Meshes created at runtime are not serialized, so a sprite loaded with a stored image
			// name rebuilds its quad here.
			if(imageName != string.Empty && mesh == null)
				CreateMissingMesh();
		}
		
		/// <summary>
		/// Destroys created Mesh and Material
		/// </summary>
		void OnDestroy()
		{
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}
#endregion
		
#region Private methods
		
		private bool SetImageOnCurrentAtlas(string imgName)
		{
			if(!_atlas)
				return false;
			
			// Get atlas image index
			int imageIndex = _atlas.GetIndexByName(imgName);
			
			// If image doesn't exist on current atlas
			if(imageIndex == -1)
				return false;
			
			// Set image using atlas index
			SetImageAtAtlasIndex(imageIndex);
			
			return true;
		}
		
		private void CreateMissingMesh()
		{
			// If we are on atlas mode
			if(_atlas)
			{
				// Gets atlas object index
				int atlasObjectIndex = _atlas.GetIndexByName(_imageName);
				
				// If there is set image name was found on atlas
				if(atlasObjectIndex != -1)
				{
					exAtlas.Element buffer = _atlas.elements[atlasObjectIndex];
					Rect rect = buffer.trimRect;
					// The quad uses the trimmed size, not the original untrimmed image size.
					if(buffer.rotated)
						CreateMesh(new Vector2(rect.height, rect.width));
					else CreateMesh(new Vector2(rect.width, rect.height));		// Buffer is trimmed size
				}
				// Else image set was not found
				else
				{
					Debug.LogError("AUSprite " + name + " don't work properly because " + imageName + " was not found on atlas " + _atlas.name);
				}
			}
			// Else we are on non-atlas mode
			else if(material)
			{
				// Create mesh
				Vector2 textureSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh(textureSize);
			}
		}
		
		/// <summary>
		/// UV order matches the vertex order: 0 top-left, 1 top-right, 2 bottom-left, 3
		/// bottom-right. For rotated elements the corners are turned a quarter-turn so the image
		/// appears upright.
		/// </summary>
		private void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			Vector2[] uvList = new Vector2[4];

			if(rotated)
			{
				uvList[0] = new Vector2(xEnd, yEnd);
				uvList[1] = new Vector2(xEnd, yStart);
				uvList[2] = new Vector2(xStart, yEnd);	
				uvList[3] = new Vector2(xStart, yStart);
			}
			else
			{
				uvList[0] = new Vector2(xStart, yEnd);
				uvList[1] = new Vector2(xEnd, yEnd);
				uvList[2] = new Vector2(xStart, yStart);	
				uvList[3] = new Vector2(xEnd, yStart);
			}

			// Sets new UVs

			if(mesh)
				mesh.uv = uvList;
			
			else Debug.LogError("Can not update UVs because there is no mesh");
		}
		
		private void UpdateVertices(Vector2 newSize)
		{

			Vector3[] vertexList = new Vector3[4];
			
			// Change vertices position
			switch(layer.anchor)
			{
				case AULayer.Anchor.Center:
					vertexList[0] = new Vector3(-newSize.x / 2f, newSize.y  / 2f, 0);	
					vertexList[1] = new Vector3(newSize.x  / 2f, newSize.y  / 2f, 0);	
					vertexList[2] = new Vector3(-newSize.x / 2f, -newSize.y / 2f, 0);  	
					vertexList[3] = new Vector3(newSize.x  / 2f, -newSize.y / 2f, 0);
					break;
				
				case AULayer.Anchor.BottomLeft:
					vertexList[0] = new Vector3(0, newSize.y, 0);	
					vertexList[1] = new Vector3(newSize.x, newSize.y, 0);	
					vertexList[2] = new Vector3(0, 0, 0);  	
					vertexList[3] = new Vector3(newSize.x, 0, 0);
					break;
				
				case AULayer.Anchor.TopLeft:
					vertexList[0] = new Vector3(0, 0, 0);	
					vertexList[1] = new Vector3(newSize.x, 0, 0);	
					vertexList[2] = new Vector3(0, -newSize.y, 0);  	
					vertexList[3] = new Vector3(newSize.x, -newSize.y, 0);
					break;
				
				case AULayer.Anchor.BottomCenter:
					vertexList[0] = new Vector3(-newSize.x / 2f, newSize.y, 0);	
					vertexList[1] = new Vector3(newSize.x  / 2f, newSize.y, 0);	
					vertexList[2] = new Vector3(-newSize.x / 2f, 0, 0);  	
					vertexList[3] = new Vector3(newSize.x  / 2f, 0, 0);
					break;
				
				case AULayer.Anchor.TopCenter:
					vertexList[0] = new Vector3(-newSize.x / 2f, 0, 0);	
					vertexList[1] = new Vector3(newSize.x  / 2f, 0, 0);	
					vertexList[2] = new Vector3(-newSize.x / 2f, -newSize.y, 0);  	
					vertexList[3] = new Vector3(newSize.x  / 2f, -newSize.y, 0);
					break;
			}
			
			// Sets new vertices
			
			if(mesh)
			{
				mesh.vertices = vertexList;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}
		
		private void CreateMesh(Vector2 textureSize)
		{
			Vector3[] vertexList = new Vector3[4];
			
            // Change vertices position
			switch(layer.anchor)
			{
				case AULayer.Anchor.Center:
					vertexList[0] = new Vector3(-textureSize.x / 2f, textureSize.y  / 2f, 0);	
					vertexList[1] = new Vector3(textureSize.x  / 2f, textureSize.y  / 2f, 0);	
					vertexList[2] = new Vector3(-textureSize.x / 2f, -textureSize.y / 2f, 0);  	
					vertexList[3] = new Vector3(textureSize.x  / 2f, -textureSize.y / 2f, 0);
					break;
				
				case AULayer.Anchor.BottomLeft:
					vertexList[0] = new Vector3(0, textureSize.y, 0);	
					vertexList[1] = new Vector3(textureSize.x, textureSize.y, 0);	
					vertexList[2] = new Vector3(0, 0, 0);  	
					vertexList[3] = new Vector3(textureSize.x, 0, 0);
					break;
				
				case AULayer.Anchor.TopLeft:
					vertexList[0] = new Vector3(0, 0, 0);	
					vertexList[1] = new Vector3(textureSize.x, 0, 0);	
					vertexList[2] = new Vector3(0, -textureSize.y, 0);  	
					vertexList[3] = new Vector3(textureSize.x, -textureSize.y, 0);
					break;
				
				case AULayer.Anchor.BottomCenter:
					vertexList[0] = new Vector3(-textureSize.x / 2f, textureSize.y, 0);	
					vertexList[1] = new Vector3(textureSize.x  / 2f, textureSize.y, 0);	
					vertexList[2] = new Vector3(-textureSize.x / 2f, 0, 0);  	
					vertexList[3] = new Vector3(textureSize.x  / 2f, 0, 0);
					break;
				
				case AULayer.Anchor.TopCenter:
					vertexList[0] = new Vector3(-textureSize.x / 2f, 0, 0);	
					vertexList[1] = new Vector3(textureSize.x  / 2f, 0, 0);	
					vertexList[2] = new Vector3(-textureSize.x / 2f, -textureSize.y, 0);  	
					vertexList[3] = new Vector3(textureSize.x  / 2f, -textureSize.y, 0);
					break;
			}
			
			// Two triangles, (0,1,2) and (2,1,3), cover the quad with the corner order used in the
			// anchor cases above.
			int[] triangleList = new int[] {0,1,2,2,1,3};
			
			Vector3[] normalList = new Vector3[4];
			
			Vector3 temp = new Vector3(0,0,-1);
			normalList[0] = temp;
			normalList[1] = temp;
			normalList[2] = temp;
			normalList[3] = temp;
			
			Color[] colorList = new Color[4];
			Color white = Color.white;
			// Vertex alpha takes the layer's world opacity only when the mesh is created. Later
			// opacity changes are not written here.
			white.a = layer.worldOpacity;
			colorList[0] = white;
			colorList[1] = white;
			colorList[2] = white;
			colorList[3] = white;
			
			
			
			Mesh m = new Mesh();
			m.vertices = vertexList;
			m.triangles = triangleList;
			m.normals = normalList;
			m.colors = colorList;
			
			// Destroy the last created mesh
			DestroyCurrentMesh();
			
			mesh = m;
			
			// If its on atlas mode
			if(_atlas)
			{
				int targetIndex = _atlas.GetIndexByName(imageName);
				if(targetIndex != -1)
				{
					exAtlas.Element element = _atlas.elements[targetIndex];
					float xStart = element.coords.x;
					float yStart = element.coords.y;
					float xEnd	 = element.coords.xMax;
					float yEnd   = element.coords.yMax;
					UpdateUVs(xStart, yStart, xEnd, yEnd, element.rotated);
				}
				else UpdateUVs(0, 0, 1, 1, false);
			}
			// Else it's on non-atlas
			else UpdateUVs(0, 0, 1, 1, false);
		}
		
		private void CreateMaterial(Texture tex)
		{
			Material material = new Material(Shader.Find("ex2D/Alpha Blended"));
			material.name = tex.name;
			material.color = Color.white;
			material.SetTexture("_MainTex", tex);
			
			// The previous material is destroyed before the new one is assigned, otherwise the
			// material getter would return the new one.
			DestroyCurrentMaterial();
			this.material = material;
			meshRenderer.enabled = true;
		}
		
		void DestroyCurrentMesh()
		{
			// Destroy the last created mesh
			if(mesh)
				DestroyImmediate(mesh);
		}
		
		void DestroyCurrentMaterial()
		{
			// Destroy the last created material
			if(Application.isPlaying && material)
				DestroyImmediate(material);
		}
#endregion
	}
}
