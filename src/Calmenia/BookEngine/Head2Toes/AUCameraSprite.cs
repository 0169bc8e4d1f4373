/*
 * Shows a camera feed on a textured quad. Init builds a texture, a blended material and a quad
 * mesh of the requested width and height, then hands the texture's native ID to an
 * AUCameraSpriteHelper. While the helper reports itself open, Update asks it for the current frame
 * and reassigns the texture to the renderer's material. StartCamera, StopCamera and
 * OnApplicationPause drive the helper and the _isPlaying flag, and OnDestroy releases the mesh,
 * material, texture and helper. Init must run before StartCamera or StopCamera, because those two
 * use the helper without checking for it.
 */
using System;
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
	[RequireComponent(typeof(AULayer))]
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[ExecuteInEditMode]
	[AddComponentMenu("Calmenia/AU Camera Sprite")]
	public class AUCameraSprite : AUListenableMonoBehaviour<AUCameraSpriteListener>
	{
		/// <summary>
		/// Created once by Init at 0 by 0 pixels; its native texture ID is what the helper is
		/// given.
		/// </summary>
		private Texture2D 				_texture;
		private MeshFilter 				_meshFilter;
		private MeshRenderer 			_meshRenderer;
		private AULayer 				_layer;
		private string 					_filename;
		private bool 					_isPlaying;
		
		private IntPtr 					_cameraSpriteObject;
		/// <summary>
		/// Set once Init has created the helper. Update and OnApplicationPause return early while
		/// it is false, and OnDestroy clears it.
		/// </summary>
		private bool 					_hasObject;
	
		/// <summary>
		/// Size of the current quad. Init compares against it so the mesh is rebuilt only when the
		/// size changes.
		/// </summary>
		private int 					_meshWidth;
		private int 					_meshHeight;
		
		private AUCameraSpriteHelper _cameraPlayer;

		public bool IsPlaying
		{
			get { return _isPlaying; }
		}

		private void Awake()
		{
		}

		public void Init (AUCameraSpriteHelper.CameraType type, int width, int height)
		{
			// The first call builds the texture, material and mesh. Later calls keep the texture
			// and material and rebuild only the quad when the size differs: Init(t, 640, 480)
			// followed by Init(t, 640, 360) recreates just the mesh.
			if (!_texture) {
				_texture = new Texture2D(0, 0, TextureFormat.RGB565, false);
				_texture.filterMode = FilterMode.Bilinear;
				_texture.wrapMode = TextureWrapMode.Clamp;
				DestroyCurrentMaterial();
				CreateMaterial(_texture);
				DestroyCurrentMesh();
				CreateMesh(new Vector2(width, height));
				_meshWidth = width;
				_meshHeight = height;
			}
			else if (_meshWidth != width || _meshHeight != height) {
				DestroyCurrentMesh();
				CreateMesh(new Vector2(width, height));
				_meshWidth = width;
				_meshHeight = height;
			}

			// The helper is created once. On later calls it is deinitialized, then initialized
			// again below with the new type and size.
			if (!_hasObject)			
			{
				_cameraPlayer = new AUCameraSpriteHelper();
				_hasObject = true;
			}
			else
			{
				_cameraPlayer.Deinit();
			}

			// The helper is bound to the same texture that Update assigns to the material each
			// frame.
			int textureID = _texture.GetNativeTextureID();
				_cameraPlayer.Init(type, width, height, textureID);
			

			_isPlaying = true;
		}
		
		public void Play ()
		{
		}
		
		/// <summary>
		/// Clearing _isPlaying keeps OnApplicationPause from restarting the camera on resume. The
		/// "Stopped" message changes no state in CameraSpriteDidFinishPlaying.
		/// </summary>
		public void StopCamera ()
		{
			_isPlaying = false;
			_cameraPlayer.Stop();
			CameraSpriteDidFinishPlaying("Stopped");
		}
		
		public void StartCamera ()
		{
			_isPlaying = true;
			_cameraPlayer.Start();
		}

		/// <summary>
		/// Only "Completed" changes state, by clearing _isPlaying. "Loop", "Stopped", "Switched"
		/// and any other string leave everything as it is.
		/// </summary>
		public void CameraSpriteDidFinishPlaying (string msg)
		{
			// { "Loop", "Stopped", "Completed", "Switched" };
			if (msg == "Loop") {
				// do nothing
			} else if (msg == "Stopped") {
			} else if (msg == "Completed") {
				_isPlaying = false;
			} else if (msg == "Switched") {
			}
		}

		private void Update()
		{
			if (!_hasObject)
				return;

			if (!_cameraPlayer.IsOpen())
				return;

			_cameraPlayer.GetCurrentFrame();
			// Makes Unity discard its cached render state after the helper call, before the
			// material is touched again.
			GL.InvalidateState();
			// Reassigned every frame with scale 1 and offset 0, so the whole texture covers the
			// quad.
			meshRenderer.material.mainTexture = _texture;
			meshRenderer.material.mainTextureScale = new Vector2(1f, 1f);
			meshRenderer.material.mainTextureOffset = new Vector2(0f, 0f);
		}

		/// <summary>
		/// Pausing the app stops the camera and resuming starts it again, but only while the helper
		/// reports it open and the reader has not stopped it.
		/// </summary>
		private void OnApplicationPause(bool pause)
		{
			if (!_hasObject)
				return;

			if (!_cameraPlayer.IsOpen())
				return;

			if (pause) {
				_cameraPlayer.Stop();
			} else if (_isPlaying) {
				_cameraPlayer.Start();
			}
		}

		private AULayer layer { get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); } }
		private MeshFilter meshFilter { get { return _meshFilter ? _meshFilter : (_meshFilter = GetComponent<MeshFilter>()); } }
		private MeshRenderer meshRenderer { get { return _meshRenderer ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>()); } }
		
		/// <summary>
		/// In edit mode this reads and writes the shared mesh. In play mode it uses the renderer's
		/// own mesh and reports null while that mesh has no vertices, so UpdateUVs and
		/// DestroyCurrentMesh treat an empty mesh as missing.
		/// </summary>
		private Mesh mesh
		{
			get
			{
				if (!Application.isPlaying) return meshFilter.sharedMesh;
				if (meshFilter.mesh.vertices.Length > 0) return meshFilter.mesh;
				return null;
			}
			set
			{
				if (!Application.isPlaying) meshFilter.sharedMesh = value;
				else meshFilter.mesh = value;
			}
		}
		
		/// <summary>
		/// Shared material in edit mode, the renderer's own material in play mode, matching the
		/// mesh property.
		/// </summary>
		private Material material
		{
			get
			{
				if (!Application.isPlaying) return meshRenderer.sharedMaterial;
				return meshRenderer.material;
			}
			set
			{
				if (!Application.isPlaying) meshRenderer.sharedMaterial = value;
				else meshRenderer.material = value;
			}
		}

		private void OnDestroy()
		{
			Debug.Log("call AUVideoSprite::onDestroy()");

			DestroyCurrentMesh();
			DestroyCurrentMaterial();
			_hasObject = false;
			Destroy(_texture);
			if (_cameraPlayer != null)
				_cameraPlayer.Deinit();
		}
		
		/// <summary>
		/// Sizes the quad from the pixel width and height of the material's main texture.
		/// </summary>
		private void CreateMissingMesh()
		{
			// Can't fix what isn't there
			if (material != null)
			{
				Vector2 textureSize = new Vector2((float)material.mainTexture.width, (float)material.mainTexture.height);
				
				CreateMesh(textureSize);
			}
		}
		
		/// <summary>
		/// Vertices are ordered top-left, top-right, bottom-left, bottom-right. Unrotated, u runs
		/// from xStart to xEnd left to right, with yEnd on top. Rotated turns the image a quarter
		/// turn: the top-left vertex gets (xEnd, yEnd) and the top-right gets (xEnd, yStart).
		/// </summary>
		private void UpdateUVs (float xStart, float yStart, float xEnd, float yEnd, bool rotated)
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
		/// Uses the same vertex layout as CreateMesh. Anchors other than these three leave all four
		/// vertices at the origin. The layer is notified only when a mesh exists.
		/// </summary>
		private void UpdateVertices(Vector2 newSize)
		{
			Vector3[] verts = new Vector3[4];
			
			// Calculate the vertices
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				verts[0] = new Vector3(-newSize.x * 0.5f, newSize.y * 0.5f, 0f);
				verts[1] = new Vector3(newSize.x * 0.5f, newSize.y * 0.5f, 0f);
				verts[2] = new Vector3(-newSize.x * 0.5f, -newSize.y * 0.5f, 0f);
				verts[3] = new Vector3(newSize.x * 0.5f, -newSize.y * 0.5f, 0f);
				break;
				
			case AULayer.Anchor.BottomLeft:
				verts[0] = new Vector3(0f, newSize.y, 0f);
				verts[1] = new Vector3(newSize.x, newSize.y, 0f);
				verts[2] = new Vector3(0f, 0f, 0f);
				verts[3] = new Vector3(newSize.x, 0f, 0f);
				break;
				
			case AULayer.Anchor.TopLeft:
				verts[0] = new Vector3(0f, 0f, 0f);
				verts[1] = new Vector3(newSize.x, 0f, 0f);
				verts[2] = new Vector3(0f, -newSize.y, 0f);
				verts[3] = new Vector3(newSize.x, -newSize.y, 0f);
				break;
				
			default:
				break;
			}
			
			// Set mesh object
			if (mesh)
			{
				mesh.vertices = verts;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}

		/// <summary>
		/// With a 640 by 480 size and the Center anchor, the vertices are (-320,240), (320,240),
		/// (-320,-240), (320,-240). The indices form two triangles sharing the 1–2 edge. Normals
		/// face -z, and vertex colors are white with alpha taken from layer.worldOpacity.
		/// </summary>
		private void CreateMesh(Vector2 textureSize)
		{
			Vector3[] verts = new Vector3[4];
			
			// Calculate the vertices
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				verts[0] = new Vector3(-textureSize.x * 0.5f, textureSize.y * 0.5f, 0f);
				verts[1] = new Vector3(textureSize.x * 0.5f, textureSize.y * 0.5f, 0f);
				verts[2] = new Vector3(-textureSize.x * 0.5f, -textureSize.y * 0.5f, 0f);
				verts[3] = new Vector3(textureSize.x * 0.5f, -textureSize.y * 0.5f, 0f);
				break;
				
			case AULayer.Anchor.BottomLeft:
				verts[0] = new Vector3(0f, textureSize.y, 0f);
				verts[1] = new Vector3(textureSize.x, textureSize.y, 0f);
				verts[2] = new Vector3(0f, 0f, 0f);
				verts[3] = new Vector3(textureSize.x, 0f, 0f);
				break;
				
			case AULayer.Anchor.TopLeft:
				verts[0] = new Vector3(0f, 0f, 0f);
				verts[1] = new Vector3(textureSize.x, 0f, 0f);
				verts[2] = new Vector3(0f, -textureSize.y, 0f);
				verts[3] = new Vector3(textureSize.x, -textureSize.y, 0f);
				break;
				
			default:
				break;
			}
			
			int[] indices = new int[]{ 0, 1, 2,  2, 1, 3 };
			
			Vector3[] normals = new Vector3[4];
			Vector3 normal = new Vector3(0f, 0f, -1f);
			normals[0] = normal;
			normals[1] = normal;
			normals[2] = normal;
			normals[3] = normal;
			
			Color[] colors = new Color[4];
			Color color = Color.white;
			color.a = layer.worldOpacity;
			colors[0] = color;
			colors[1] = color;
			colors[2] = color;
			colors[3] = color;
			
			Mesh m = new Mesh();
			m.vertices = verts;
			m.triangles = indices;
			m.normals = normals;
			m.colors = colors;
			
			// Assign the mesh
			DestroyCurrentMesh();
			// UVs are written after assignment, because the mesh getter returns null in play mode
			// until the mesh has vertices.
			mesh = m;
			
			// Update UV
			UpdateUVs(0f, 0f, 1f, 1f, false);
		}
		
		private void CreateMaterial(Texture tex)
		{
				// The material is named after the texture and tinted white, and the renderer is
				// switched on.
				Shader s = Shader.Find("AUProjectManager/VideoSpriteRGB Blended");
			
			Material mat = new Material(s);
			meshRenderer.enabled = true;
			mat.name = tex.name;
			mat.color = Color.white;
			
			DestroyCurrentMaterial();
			material = mat;
		}

		private void DestroyCurrentMesh ()
		{
			if (mesh != null) DestroyImmediate(mesh);
		}
		
		private void DestroyCurrentMaterial ()
		{
			// Destroys the material only in play mode, so the shared material used in edit mode is
			// left alone.
			if (Application.isPlaying && material != null) DestroyImmediate(material);
		}
	}
}
