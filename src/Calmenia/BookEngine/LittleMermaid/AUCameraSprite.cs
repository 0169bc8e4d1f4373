/*
 * Shows a live camera feed on one textured quad. Init builds a texture, a material and a quad mesh
 * sized to the requested width and height. It then hands the texture's native id to an
 * AUCameraSpriteHelper. Each Update asks the helper for the current frame and re-binds the texture
 * to the renderer's material. StopCamera, StartCamera and application pause drive the helper, and
 * _isPlaying records whether playback should resume. The mesh and material accessors use shared
 * assets in the editor and per-renderer instances in play mode, and the Cleanup methods destroy
 * what was built.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	[AddComponentMenu("Calmenia/AU Camera Sprite")]
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	public class AUCameraSprite : AUListenableMonoBehaviour<AUCameraSpriteListener>
	{
		private Texture2D _texture;
		
		private MeshFilter _meshFilter;
		
		private MeshRenderer _meshRenderer;
		
		private AULayer _layer;
		
		private string _filename;
		
		private bool _isPlaying;
		
		private System.IntPtr _cameraSpriteObject;
		
		/// <summary>
		/// True once _cameraPlayer has been created. Init, Update and OnApplicationPause test this
		/// flag instead of checking the helper for null, and OnDestroy clears it.
		/// </summary>
		private bool _hasObject;
		
		/// <summary>
		/// Size of the current quad. Init compares it with the requested size so that a repeat call
		/// rebuilds the mesh only when the size changes.
		/// </summary>
		private int _meshWidth;
		
		private int _meshHeight;
		
		private AUCameraSpriteHelper _cameraPlayer;

		public bool IsPlaying {
			get {
				return _isPlaying;
			}
		}

		private void Awake()
		{
		}

		/// <summary>
		/// Must run before StartCamera or StopCamera, because those use _cameraPlayer without
		/// checking it. The first call builds the texture, material and mesh. A later call, say
		/// 640x480 after 1280x720, keeps the texture and material and only rebuilds the quad.
		/// </summary>
		public void Init(AUCameraSpriteHelper.CameraType type, int width, int height)
		{
			if (!_texture) {
				// The texture starts at 0x0. Only its native id is passed to the helper, and Init
				// itself never resizes or fills it.
				_texture = new Texture2D (0, 0, TextureFormat.RGB565, false);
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

			// The helper is created only once. On later calls the existing instance is
			// deinitialised here and reinitialised below with the new size.
			if (!_hasObject) {
				_cameraPlayer = new AUCameraSpriteHelper();
				_hasObject = true;
            } else {
				// 再生をとめる
				_cameraPlayer.Deinit();
            }

			int texID = _texture.GetNativeTextureID();

			// initialize player object
			_cameraPlayer.Init(type, width, height, texID);
            
			_isPlaying = true;
		}

		public void Play()
		{
		}

		/// <summary>
		/// _isPlaying is cleared first so that OnApplicationPause will not restart the camera on
		/// resume. The "Stopped" message matches no case below, so it changes nothing further.
		/// </summary>
		public void StopCamera()
		{
			_isPlaying = false;

			_cameraPlayer.Stop();

			CameraSpriteDidFinishPlaying("Stopped");
		}

		public void StartCamera()
		{
			_isPlaying = true;

			_cameraPlayer.Start();
		}

		/// <summary>
		/// Only "Completed" changes state; "Loop", "Switched" and any other string are ignored.
		/// </summary>
		public void CameraSpriteDidFinishPlaying(string msg)
		{
			switch(msg)
			{
			case "Loop":
				break;
			case "Completed":
				_isPlaying = false;
				break;
			case "Switched":
				break;
			}
		}

		void Update()
		{
			if (!_hasObject)
				return;

			if (!_cameraPlayer.IsOpen())
				return;

			_cameraPlayer.GetCurrentFrame ();

			// GL.InvalidateState makes Unity discard its cached graphics state, so state changed
			// while the frame was fetched is re-read before the next draw.
			GL.InvalidateState();
			
			// The texture is re-bound every frame with full scale and zero offset. In play mode
			// meshRenderer.material is this renderer's own material instance.
			meshRenderer.material.mainTexture = _texture;
			meshRenderer.material.mainTextureScale = new Vector2(1, 1);
			meshRenderer.material.mainTextureOffset = new Vector2(0, 0);
		}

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

		private AULayer layer {
			get {
				if (_layer) return _layer;
				return _layer = GetComponent<AULayer>();
			}
		}
		
		private MeshFilter meshFilter {
			get {
				if (_meshFilter) return _meshFilter;
				return _meshFilter = GetComponent<MeshFilter>();
			}
		}
		
		private MeshRenderer meshRenderer {
			get {
				if (_meshRenderer) return _meshRenderer;
				return _meshRenderer = GetComponent<MeshRenderer>();
			}
		}

		/// <summary>
		/// In play mode, reading meshFilter.mesh gives the filter its own mesh copy. A copy with no
		/// vertices is reported as null, so callers treat it as missing.
		/// </summary>
		private Mesh mesh {
			get {
				if (!Application.isPlaying) {
					return meshFilter.sharedMesh;
				}
				else if (meshFilter.mesh.vertices.Length > 0) {
					return meshFilter.mesh;
				}
				return null;
			}
			set {
				if (!Application.isPlaying) {
					meshFilter.sharedMesh = value;
				}
				else {
					meshFilter.mesh = value;
				}
			}
		}
		
		private Material material {
			get {
				return Application.isPlaying ? meshRenderer.material : meshRenderer.sharedMaterial;
			}
			set
			{
				if (!Application.isPlaying) {
					meshRenderer.sharedMaterial = value;
				} else {
					meshRenderer.material = value;
				}
			}
		}
		
		void OnDestroy()
		{
			Debug.Log("call AUVideoSprite::onDestroy()");

			DestroyCurrentMesh();
			DestroyCurrentMaterial();

			_hasObject = false;
			Destroy(_texture);
			// The helper is deinitialised only if Init ever created it.
			if (_cameraPlayer != null)
				_cameraPlayer.Deinit();
		}

		private void CreateMissingMesh()
		{
			// Sizes the quad from the material's main texture, so a 256x128 texture gives a quad
			// 256 units wide and 128 tall.
			if (material) {
				Vector2 size = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh(size);
			}
		}

		private void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			// UVs follow the vertex order top-left, top-right, bottom-left, bottom-right. Over the
			// full 0..1 range, the plain case maps vertex 0 to (0,1) and vertex 3 to (1,0). The
			// rotated case maps vertex 0 to (1,1), vertex 1 to (1,0), vertex 2 to (0,1) and vertex
			// 3 to (0,0).
			Vector2[] uv = new Vector2[4];

			if (rotated)
			{
				uv[0] = new Vector2(xEnd, yEnd);
				uv[1] = new Vector2(xEnd, yStart);
				uv[2] = new Vector2(xStart, yEnd);
				uv[3] = new Vector2(xStart, yStart);
			}
			else
			{
				uv[0] = new Vector2(xStart, yEnd);
				uv[1] = new Vector2(xEnd, yEnd);
				uv[2] = new Vector2(xStart, yStart);
				uv[3] = new Vector2(xEnd, yStart);
			}

			if (mesh)
			{
				mesh.uv = uv;
			}
			else
			{
				Debug.LogError("Can not update UVs because there is no mesh");
			}
		}

		private void UpdateVertices(Vector2 newSize)
		{
			Vector3[] array = new Vector3[4];

			// Example: 640x480 with the Center anchor gives corners (-320,240), (320,240),
			// (-320,-240) and (320,-240). BottomLeft puts the origin at the bottom-left corner and
			// TopLeft puts it at the top-left corner. Any other anchor leaves all four vertices at
			// the origin.
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				array[0] = new Vector3(-newSize.x * 0.5f, newSize.y * 0.5f, 0f);
				array[1] = new Vector3(newSize.x * 0.5f, newSize.y * 0.5f, 0f);
				array[2] = new Vector3(-newSize.x * 0.5f, -newSize.y * 0.5f, 0f);
				array[3] = new Vector3(newSize.x * 0.5f, -newSize.y * 0.5f, 0f);
				break;

			case AULayer.Anchor.BottomLeft:
				array[0] = new Vector3(0f, newSize.y, 0f);
				array[1] = new Vector3(newSize.x, newSize.y, 0f);
				array[2] = new Vector3(0f, 0f, 0f);
				array[3] = new Vector3(newSize.x, 0f, 0f);
				break;

			case AULayer.Anchor.TopLeft:
				array[0] = new Vector3(0f, 0f, 0f);
				array[1] = new Vector3(newSize.x, 0f, 0f);
				array[2] = new Vector3(0f, -newSize.y, 0f);
				array[3] = new Vector3(newSize.x, -newSize.y, 0f);
				break;
			}

			if (mesh)
			{
				mesh.vertices = array;
				mesh.RecalculateBounds();
				// The layer is notified only after the new vertices and bounds are in place.
				layer.OnVerticesUpdate();
			}
		}

		private void CreateMesh(Vector2 textureSize)
		{
			var vertices = new Vector3[4];

			// Uses the same corner layout as UpdateVertices, so a quad built here can later be
			// resized there.
			switch (layer.anchor)
			{
			case AULayer.Anchor.Center:
				vertices[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0f);
				vertices[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0f);
				vertices[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0f);
				vertices[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0f);
				break;
			case AULayer.Anchor.BottomLeft:
				vertices[0] = new Vector3(0f, textureSize.y, 0f);
				vertices[1] = new Vector3(textureSize.x, textureSize.y, 0f);
				vertices[2] = new Vector3(0f, 0f, 0f);
				vertices[3] = new Vector3(textureSize.x, 0f, 0f);
				break;
			case AULayer.Anchor.TopLeft:
				vertices[0] = new Vector3(0f, 0f, 0f);
				vertices[1] = new Vector3(textureSize.x, 0f, 0f);
				vertices[2] = new Vector3(0f, -textureSize.y, 0f);
				vertices[3] = new Vector3(textureSize.x, -textureSize.y, 0f);
				break;
			}

			// Two triangles, (0,1,2) and (2,1,3), split the quad along the top-right to
			// bottom-left diagonal.
			var indices = new[] { 0, 1, 2, 2, 1, 3 };

			var normals = new[]
			{
				new Vector3(0f, 0f, -1f),
				new Vector3(0f, 0f, -1f),
				new Vector3(0f, 0f, -1f),
				new Vector3(0f, 0f, -1f)
			};

			var vertexColor = Color.white;
			// Vertex alpha takes the layer's world opacity at the moment the mesh is built;
			// nothing here follows later opacity changes.
			vertexColor.a = layer.worldOpacity;

			var colors = new[]
			{
				vertexColor, vertexColor, vertexColor, vertexColor
			};

			// create mesh
			Mesh newMesh = new Mesh();
			newMesh.vertices = vertices;
			newMesh.triangles = indices;
			newMesh.normals = normals;
			newMesh.colors = colors;

			// The old mesh is destroyed before the setter stores the new one, because after the
			// swap the mesh accessor would return the new mesh instead.
			DestroyCurrentMesh();

			mesh = newMesh;

			UpdateUVs(0, 0, 1.0f, 1.0f, false);
		}

		private void CreateMaterial(Texture tex)
		{
			var mat = new Material (Shader.Find ("AUProjectManager/VideoSpriteRGB Blended"));
			
			meshRenderer.enabled = true;
			mat.name = tex.name;
			mat.color = Color.white;
			// Same ordering as in CreateMesh: the old material is destroyed before the material
			// setter replaces it.
			DestroyCurrentMaterial();
			material = mat;
		}
		
		#region Cleanup
		
		private void DestroyCurrentMesh()
		{
			if (mesh)
			{
				DestroyImmediate(mesh);
			}
		}
		
		private void DestroyCurrentMaterial()
		{
			// In the editor the shared material is left untouched; only play-mode instances are
			// destroyed.
			if (Application.isPlaying && material)
			{
				DestroyImmediate(material);
			}
		}
		
		#endregion
	}
}
