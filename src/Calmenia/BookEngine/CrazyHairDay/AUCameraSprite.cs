/*
 * Shows frames from a camera helper on a textured quad that belongs to an AULayer. The first Init
 * creates an RGB565 texture, a material on a named blended shader and a quad sized width by height
 * around the layer's anchor. Later Init calls rebuild only the quad, and only when the size
 * changes. Init then creates an AUCameraSpriteHelper, or deinitializes and reuses the existing
 * one, and binds it to the texture's native ID. Each Update, while the helper reports an open
 * session, it requests the current frame, invalidates cached GL state and reassigns the texture.
 * StartCamera, StopCamera and app pause and resume switch the helper on and off.
 */
using System;
using UnityEngine;
namespace Calmenia.BookEngine.CrazyHairDay {
	/// <summary>
	/// ExecuteInEditMode makes Update, OnDestroy and the other callbacks run in the editor as well,
	/// which is why the mesh and material accessors switch on Application.isPlaying.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[AddComponentMenu("Calmenia/AU Camera Sprite")]
	public class AUCameraSprite : AUListenableMonoBehaviour<AUCameraSpriteListener> {
		private Texture2D _texture = null;
		private MeshFilter _meshFilter = null;
		private MeshRenderer _meshRenderer = null;
		private AULayer _layer = null;
		
		//====================
		// member value
		//--------------------
		private string _filename = null;
		/// <summary>
		/// Set by Init and StartCamera, and cleared by StopCamera and by a "Completed" message.
		/// </summary>
		private bool _isPlaying = false;
		private IntPtr _cameraSpriteObject = System.IntPtr.Zero;
		
		private bool _hasObject = false;
		/// <summary>
		/// Size of the current quad. Init compares against it so the mesh is rebuilt only when a
		/// different size is requested.
		/// </summary>
		private int _meshWidth = 0;
		private int _meshHeight = 0;


		//====================
		// player
		//--------------------
		private AUCameraSpriteHelper _cameraPlayer = null;
		
		
		//====================
		// public methods
		//--------------------
		public bool IsPlaying	{
			get {
				return _isPlaying;
			}
		}
		
		//--------------------
		// private methods
		//--------------------
		private void Awake()	{
			
		}		
		/// <summary>
		/// On the first call, when there is no texture yet, everything is built. Afterwards the
		/// stored size decides: Init(type, 640, 480) twice keeps the quad, while a following
		/// Init(type, 480, 640) destroys and rebuilds it. The texture is created at 0 by 0; width
		/// and height size the quad and are passed to the helper.
		/// </summary>
		public void Init(AUCameraSpriteHelper.CameraType type, int width, int height)	{
			if (!_texture)	{
				_texture = new Texture2D(0, 0, TextureFormat.RGB565,  false);
				_texture.filterMode = FilterMode.Bilinear;
				_texture.wrapMode = TextureWrapMode.Clamp;
				
				
				
				this.DestroyCurrentMaterial();
				this.CreateMaterial(_texture);
				this.DestroyCurrentMesh();
				this.CreateMesh(new Vector2(width, height));
				_meshWidth = width;
				_meshHeight = height;
			}
			else	{
				if (_meshWidth != width || _meshHeight != height)	{
					this.DestroyCurrentMesh();
					this.CreateMesh(new Vector2(width, height));
					_meshWidth = width;
					_meshHeight = height;
					
				}
			}
			
			// make camera player
			if (!_hasObject)	{
				_cameraPlayer = new AUCameraSpriteHelper();
				_hasObject = true;
			}
			else	{
				_cameraPlayer.Deinit();
			}
			
			
			// init camera
			int textureID = _texture.GetNativeTextureID();
			
			_cameraPlayer.Init(type, width, height, textureID);
			
			// start play
			_isPlaying = true;
		}
		
		public void Play()	{
			
		}

		
		/// <summary>
		/// Needs a prior Init, because the helper exists only from then on. The "Stopped" message
		/// it sends is ignored by CameraSpriteDidFinishPlaying, so only the flag change here has an
		/// effect.
		/// </summary>
		public void StopCamera()	{
			_isPlaying = false;
			
			_cameraPlayer.Stop();
			
			// call delegate method
			this.CameraSpriteDidFinishPlaying("Stopped");	
		}
		
		public void StartCamera()	{
			// start play
			_isPlaying = true;
			_cameraPlayer.Start();
		}
		
		/// <summary>
		/// Only "Completed" changes state, by clearing the playing flag. "Loop", "Stopped",
		/// "Switched" and any other message are accepted and ignored.
		/// </summary>
		public void CameraSpriteDidFinishPlaying(string msg)	{
			if (msg == "Loop")	{
				
			}
			else if (msg == "Stopped")	{
				
			}
			else if (msg == "Completed")	{
				_isPlaying = false;
				
			}
			else if (msg == "Switched")	{
				
			}
			
		}
		
		
		/// <summary>
		/// Does nothing until Init has created the helper, and nothing while the helper reports no
		/// open session. GL.InvalidateState after the frame request makes Unity discard render
		/// state it cached before the helper's call.
		/// </summary>
		private void Update()	{
			if (!_hasObject)	return;
			if (!_cameraPlayer.IsOpen())	return;
			
			
			// get frame
			_cameraPlayer.GetCurrentFrame();
			
			
			// reset opengl status
			GL.InvalidateState();
			
			
			// apply texture
			meshRenderer.material.mainTexture = _texture;
			meshRenderer.material.mainTextureScale = new Vector2(1.0f, 1.0f);
			meshRenderer.material.mainTextureOffset = new Vector2(0.0f, 0.0f);
		}
		
		/// <summary>
		/// Stops the camera when the app is paused and restarts it on resume, but only if a session
		/// is open and the reader had not stopped it.
		/// </summary>
		private void OnApplicationPause(bool pause)	{
			if (!_hasObject) return;
			if (!_cameraPlayer.IsOpen()) return;
			
			if (pause)	{	
				// pause
				_cameraPlayer.Stop();
			}
			else if (_isPlaying)	{	
				// resume
				_cameraPlayer.Start();
			}
		}
		
		//====================
        // private layer process
        //--------------------
        private AULayer layer {
            // The three component accessors fetch once with GetComponent and cache the result;
            // RequireComponent on the class keeps each component present.
            get {
                if (_layer) {return this._layer;}
                else {return this._layer = GetComponent<AULayer>();} // create
            }
        }

        private MeshFilter meshFilter {
            get {
                if (_meshFilter) {return _meshFilter;}
                else { return this._meshFilter = this.GetComponent<MeshFilter>();}
            }
        }

        private MeshRenderer meshRenderer {
            get {
                if (_meshRenderer) {return this._meshRenderer;}
                else { return this._meshRenderer = GetComponent<MeshRenderer>();}
            }
        }

        /// <summary>
        /// Edit mode works on the filter's shared mesh and play mode on its per-object mesh. In
        /// play mode a mesh with no vertices is reported as null, which makes DestroyCurrentMesh,
        /// UpdateUVs and UpdateVertices skip it.
        /// </summary>
        private Mesh mesh {
            get {
                if (!Application.isPlaying)
                    return meshFilter.sharedMesh;
                else if (meshFilter.mesh.vertices.Length > 0)
                    return meshFilter.mesh;
                return null;
            }
            set {
                if (!Application.isPlaying)
                    meshFilter.sharedMesh = value;
                else
                    meshFilter.mesh = value;
            }
        }

        /// <summary>
        /// Same edit/play split as the mesh: edit mode reads and writes sharedMaterial, and play
        /// mode uses the renderer's own material.
        /// </summary>
        private Material material {
            get {
                if (!Application.isPlaying)
                    return meshRenderer.sharedMaterial;
                else
                    return meshRenderer.material;
            }
            set {
                if (!Application.isPlaying)
                    meshRenderer.sharedMaterial = value;
                else
                    meshRenderer.material = value;
            }
        }

		/// <summary>
		/// Frees the mesh, material and texture built in Init, then lets the helper release its
		/// resources if Init created it.
		/// </summary>
		private void OnDestroy()	{
			
			Debug.Log("call AUVideoSprite::onDestroy()");
			
			this.DestroyCurrentMesh();
			this.DestroyCurrentMaterial();
			_hasObject = false;
			Destroy(_texture);
			
			
			// destroy player
			if (_cameraPlayer != null)	{
				_cameraPlayer.Deinit();
			}
		}
		
        private void CreateMissingMesh() {
            if (material) {
                Vector2 newSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
                this.CreateMesh(newSize);
            }
        }

        /// <summary>
        /// Vertices are ordered top-left, top-right, bottom-left, bottom-right, and the unrotated
        /// UVs follow that order with yEnd at the top. The rotated set turns the image a quarter
        /// turn, so the texture's right column (u = xEnd) runs along the quad's top edge.
        /// </summary>
        private void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated) {
            Vector2[] uvs = new Vector2[4];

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

            if (mesh)
                mesh.uv = uvs;
            else
                Debug.LogError("Can not update UVs because there is no mesh");
        }

        /// <summary>
        /// Moves the four corners to a new size without touching triangles or UVs, then
        /// recalculates bounds and notifies the layer. For Center and size (640, 480) the corners
        /// become (±320, ±240).
        /// </summary>
        private void UpdateVertices(Vector2 newSize) {
            Vector3[] vertices = new Vector3[4];

            AULayer.Anchor anchor = this.layer.anchor;
            // Not prety but works...
            switch (anchor) {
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

            if (mesh) {
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
                this.layer.OnVerticesUpdate();
            }
        }

        /// <summary>
        /// Builds the quad in local units equal to the given size, placed by the layer's anchor.
        /// BottomLeft with (640, 480) gives corners (0,480), (640,480), (0,0), (640,0), while
        /// TopLeft hangs the quad below the origin.
        /// </summary>
        private void CreateMesh(Vector2 textureSize) {
            Vector3[] vertices = new Vector3[4];

            // Not prety but works...
            AULayer.Anchor anchor = this.layer.anchor;
            switch (anchor) {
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

            // Two triangles, 0-1-2 and 2-1-3, both wound clockwise when seen from negative z, the
            // side the normals below point to.
            int[] triangles = {0, 1, 2, 2, 1, 3};

            Vector3[] normals = new Vector3[4];
            for (int n = 0; n < 4; n++) {
                normals[n] = new Vector3(0.0f, 0.0f, -1.0f);
            }

            // Vertex alpha is the layer's worldOpacity at the moment the mesh is built; nothing
            // here rewrites these colours later.
            Color[] colors = new Color[4];
            Color c = Color.white;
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
            this.DestroyCurrentMesh();
            mesh = m;

            // Reset UVs
            this.UpdateUVs(0f, 0f, 1f, 1f, false);
        }

        /// <summary>
        /// Creates a white-tinted material on the named blended shader, named after the texture,
        /// enables the renderer and replaces the previous play-mode material.
        /// </summary>
        private void CreateMaterial(Texture tex) {
            Material mat = new Material(Shader.Find("AUProjectManager/VideoSpriteRGB Blended"));
            
            meshRenderer.enabled = true;
            mat.name = tex.name;
            mat.color = Color.white;
            this.DestroyCurrentMaterial();
            material = mat;
        }

        private void DestroyCurrentMesh() {
            if (mesh)
                DestroyImmediate(mesh);
        }

        /// <summary>
        /// Only play mode destroys the material; in the editor the accessor returns the shared
        /// material, which is left alone.
        /// </summary>
        private void DestroyCurrentMaterial() {
            if (Application.isPlaying && material)
                DestroyImmediate(material);
        }
	}
}
