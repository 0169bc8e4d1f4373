/*
 * Draws an image on a four-vertex quad, running in the editor as well as in play mode; the quad's
 * size and UVs come from a whole texture or from one exAtlas element. Assigning texture builds the
 * mesh and a material for it, while SetImage and SetImageAtAtlasIndex pick an atlas element by
 * name or index and rewrite the UVs and vertices, building the mesh first if it is missing. Vertex
 * placement follows the layer's anchor, and the layer is notified through OnVerticesUpdate after
 * vertices change. The mesh and material properties use shared assets outside play mode and
 * per-object instances in play mode. OnDestroy releases the mesh, and also the material in play
 * mode.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	[ExecuteInEditMode]
	[AddComponentMenu("Calmenia/AU Sprite")]
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	public class AUSprite : MonoBehaviour
	{
		public string imageName {
			get {
				return _imageName;
			}
		}

		public Texture texture {
			get {
				if (material)
					return material.mainTexture;
				return null;
			}
			// Drops the atlas and image name, destroys the old mesh and material, then builds a
			// quad sized to the texture's pixel width and height. A null value leaves no mesh, no
			// material and an empty name. Because _atlas becomes null, later SetImage calls in
			// play mode return false.
			set {
				_imageName = string.Empty;
				_atlas = null;

				DestroyCurrentMesh();
				DestroyCurrentMaterial();

				if (!value)
					return;

				_imageName = value.name;

				CreateMesh(new Vector2(value.width, value.height));

				// Outside play mode, a material already matching the image name is reused instead
				// of a new one being created.
				if (!Application.isPlaying) {
					// Find material by image name
					Material mat = EditModeUtility.GetMaterialOfImage(value.name);
					if (mat) {
						material = mat;
						meshRenderer.enabled = true;
					}
					else
						CreateMaterial(value);
				}
				else
					CreateMaterial(value);
			}
		}

		AULayer layer {
			get {
				if (_layer)
					return _layer;

				return _layer = GetComponent<AULayer>();
			}
		}

		MeshFilter meshFilter {
			get {
				if (_meshFilter)
					return _meshFilter;
				
				return _meshFilter = GetComponent<MeshFilter>();
			}
		}

		MeshRenderer meshRenderer {
			get {
				if (_meshRenderer)
					return _meshRenderer;

				return _meshRenderer = GetComponent<MeshRenderer>();
			}
		}

		/// <summary>
		/// Outside play mode the shared mesh is read and written; in play mode the filter's own
		/// instance is used. A mesh with no vertices counts as missing, so Awake and
		/// SetImageAtAtlasIndex build a new one.
		/// </summary>
		Mesh mesh {
			get {
				if (!Application.isPlaying) {
					return meshFilter.sharedMesh;
				}
				else {
					if (meshFilter.mesh.vertices.Length > 0)
						return meshFilter.mesh;
					else
						return null;
				}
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

		/// <summary>
		/// Uses the same play-mode split as mesh, applied to the renderer's material.
		/// </summary>
		Material material {
			get {
				return Application.isPlaying ? meshRenderer.material : meshRenderer.sharedMaterial;
			}
			set {
				if (!Application.isPlaying) {
					meshRenderer.sharedMaterial = value;
				}
				else {
					meshRenderer.material = value;
				}
			}
		}

		AULayer _layer;
		MeshFilter _meshFilter;
		MeshRenderer _meshRenderer;

		[SerializeField]
		private exAtlas _atlas;

		[SerializeField]
		private string _imageName = string.Empty;

		/// <summary>
		/// Returns true without work when the name is unchanged, and clears the image for an empty
		/// name. Any other name is applied only in play mode and only if it is found on the current
		/// atlas; otherwise it returns false.
		/// </summary>
		public bool SetImage(string targetImageName)
		{
			if (targetImageName == imageName)
				return true;

			if (targetImageName == string.Empty) {
				texture = null;
				return true;
			}

			if (Application.isPlaying) {
				if (!_atlas) {
					Debug.LogError("Can not set image to " + targetImageName + " because there is no atlas");
					return false;
				}
				
				if (SetImageOnCurrentAtlas(targetImageName))
					return true;
				
				Debug.LogError("Can not set image to " + targetImageName
				               + " because it is not on current atlas " + _atlas.name);
			}

			return false;
		}

		public bool SetImageAtAtlasIndex(int atlasIndex)
		{
			if (!_atlas) {
				Debug.LogError("Can not set image at atlas index because there is no atlas");
				return false;
			}
			
			if (atlasIndex < 0 || atlasIndex >= _atlas.elements.Length) {
				Debug.LogError("Can not set image at atlas index bucause the index is out-of-range");
				return false;
			}
			
			// _imageName is set first because CreateMissingMesh looks up the element by that name.
			if (!mesh) {
				_imageName = _atlas.elements[atlasIndex].name;
				CreateMissingMesh();
			}
			
			exAtlas.Element ele = _atlas.elements[atlasIndex];		
			_imageName = ele.name;
			
			float xStart = ele.coords.x;
			float yStart = ele.coords.y;
			float xEnd = ele.coords.xMax;
			float yEnd = ele.coords.yMax;		
			UpdateUVs(xStart, yStart, xEnd, yEnd, ele.rotated);
			
			// For a rotated element the trim rectangle's sides are swapped: a 40×100 trimRect
			// gives a quad 100 wide and 40 tall.
			if (ele.rotated)
				UpdateVertices(new Vector2(ele.trimRect.height, ele.trimRect.width));
			else
				UpdateVertices(new Vector2(ele.trimRect.width, ele.trimRect.height));
			
			return true;
		}

		/// <summary>
		/// Rebuilds the vertex positions at the layer's size for the new anchor; the UVs are left
		/// unchanged.
		/// </summary>
		public void OnAnchorChanged()
		{
			UpdateVertices(layer.size);
		}

		void Awake()
		{
			// Rebuilds the quad from the serialized image name and atlas when the filter has no
			// usable mesh.
			if (imageName != string.Empty && !mesh) {
				CreateMissingMesh();
			}
		}

		void OnDestroy()
		{
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}

		/// <summary>
		/// -1 from the lookup means the name is absent and returns false before anything changes.
		/// </summary>
		bool SetImageOnCurrentAtlas(string imgName)
		{
			if (!_atlas)
				return false;

			int index = _atlas.GetIndexByName(imgName);
			if (index == -1)
				return false;

			SetImageAtAtlasIndex(index);
			
			return true;
		}

		/// <summary>
		/// Sizes the new quad from the atlas element named _imageName, or from the material's
		/// texture when there is no atlas. With neither, nothing is created.
		/// </summary>
		void CreateMissingMesh()
		{
			if (_atlas) {
				int index = _atlas.GetIndexByName(_imageName);
				if (index != -1) {
					Rect trimRect = _atlas.elements[index].trimRect;
					Vector2 textureSize = _atlas.elements[index].rotated
						? new Vector2(trimRect.height, trimRect.width)
						: new Vector2(trimRect.width, trimRect.height);
					CreateMesh(textureSize);
				}
				else {
					Debug.LogError("AUSprite " + name + " don't work properly because " + imageName
					               + " was not found on atlas " + _atlas.name);
				}
			}
			else if (material) {
				Vector2 textureSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
				CreateMesh(textureSize);
			}
		}

		/// <summary>
		/// Vertices run top-left, top-right, bottom-left, bottom-right, so when unrotated the
		/// top-left corner takes (xStart, yEnd). For a rotated element the corners are assigned a
		/// quarter turn around.
		/// </summary>
		void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
			Vector2[] uvs = new Vector2[4];
			if (rotated) {
				uvs[0] = new Vector2(xEnd, yEnd);
				uvs[1] = new Vector2(xEnd, yStart);
				uvs[2] = new Vector2(xStart, yEnd);
				uvs[3] = new Vector2(xStart, yStart);
			}
			else {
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

		void UpdateVertices(Vector2 newSize)
		{
			Vector3[] verts = new Vector3[4];
			AULayer.Anchor anchor = layer.anchor;
			// Anchors other than these three leave every vertex at the origin.
			switch (anchor) {
				case AULayer.Anchor.Center: {
					verts[0] = new Vector3(-newSize.x / 2, newSize.y / 2, 0.0f); // Top Left
					verts[1] = new Vector3(newSize.x / 2, newSize.y / 2, 0.0f); // Top Right
					verts[2] = new Vector3(-newSize.x / 2, -newSize.y / 2, 0.0f); // Bottom Left
					verts[3] = new Vector3(newSize.x / 2, -newSize.y / 2, 0.0f); // Bottom Right

					break;
				}
				case AULayer.Anchor.BottomLeft: {
					verts[0] = new Vector3(0.0f, newSize.y, 0.0f); // Top Left
					verts[1] = new Vector3(newSize.x, newSize.y, 0.0f); // Top Right
					verts[2] = new Vector3(0.0f, 0.0f, 0.0f); // Bottom Left
					verts[3] = new Vector3(newSize.x, 0.0f, 0.0f); // Bottom Right
					break;
				}
				case AULayer.Anchor.TopLeft: {
					verts[0] = new Vector3(0.0f, 0.0f, 0.0f); // Top Left
					verts[1] = new Vector3(newSize.x, 0.0f, 0.0f); // Top Right
					verts[2] = new Vector3(0.0f, -newSize.y, 0.0f); // Bottom Left
					verts[3] = new Vector3(newSize.x, -newSize.y, 0.0f); // Bottom Right
					break;
				}
			}
			
			if (mesh) {
				mesh.vertices = verts;
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}

		void CreateMesh(Vector2 textureSize)
		{
			Vector3[] verts = new Vector3[4];
			AULayer.Anchor anchor = layer.anchor;
			switch (anchor) {
				case AULayer.Anchor.Center: {
					verts[0] = new Vector3(-textureSize.x / 2, textureSize.y / 2, 0.0f); // Top Left
					verts[1] = new Vector3(textureSize.x / 2, textureSize.y / 2, 0.0f); // Top Right
					verts[2] = new Vector3(-textureSize.x / 2, -textureSize.y / 2, 0.0f); // Bottom Left
					verts[3] = new Vector3(textureSize.x / 2, -textureSize.y / 2, 0.0f); // Bottom Right

					break;
				}
				case AULayer.Anchor.BottomLeft: {
					verts[0] = new Vector3(0.0f, textureSize.y, 0.0f); // Top Left
					verts[1] = new Vector3(textureSize.x, textureSize.y, 0.0f); // Top Right
					verts[2] = new Vector3(0.0f, 0.0f, 0.0f); // Bottom Left
					verts[3] = new Vector3(textureSize.x, 0.0f, 0.0f); // Bottom Right
					break;
				}
				case AULayer.Anchor.TopLeft: {
					verts[0] = new Vector3(0.0f, 0.0f, 0.0f); // Top Left
					verts[1] = new Vector3(textureSize.x, 0.0f, 0.0f); // Top Right
					verts[2] = new Vector3(0.0f, -textureSize.y, 0.0f); // Bottom Left
					verts[3] = new Vector3(textureSize.x, -textureSize.y, 0.0f); // Bottom Right
					break;
				}
			}
			
			// Two triangles sharing the 2–1 edge cover the quad; the normals face -z, and the
			// vertex alpha carries the layer's world opacity.
			int[] tris = new int[] { 0, 1, 2, 2, 1, 3 };
			
			Vector3[] normals = new Vector3[4];
			Vector3 normal = new Vector3(0.0f, 0.0f, -1.0f);
			normals[0] = normal;
			normals[1] = normal;
			normals[2] = normal;
			normals[3] = normal;
			
			Color[] colors = new Color[4];
			Color color32 = Color.white;
			color32.a = layer.worldOpacity;
			colors[0] = color32;
			colors[1] = color32;
			colors[2] = color32;
			colors[3] = color32;
			
			// Create new mesh
			Mesh m = new Mesh();
			m.vertices = verts;
			m.triangles = tris;
			m.normals = normals;
			m.colors = colors;
			
			DestroyCurrentMesh();
			mesh = m;
			
			// Create UVs
			if (_atlas) {
				int index = _atlas.GetIndexByName(imageName);
				if (index != -1) {
					exAtlas.Element ele = _atlas.elements[index];
					
					float xStart = ele.coords.x;
					float yStart = ele.coords.y;
					float xEnd = ele.coords.xMax;
					float yEnd = ele.coords.yMax;
					
					UpdateUVs(xStart, yStart, xEnd, yEnd, ele.rotated);
				}
				else {
					UpdateUVs(0, 0, 1, 1, false);
				}
			}
			else {
				UpdateUVs(0, 0, 1, 1, false);
			}
		}

		void CreateMaterial(Texture tex)
		{
			Material mat = new Material(Shader.Find("ex2D/Alpha Blended"));
			mat.name = tex.name;
			mat.color = Color.white;
			mat.SetTexture("_MainTex", tex);
			DestroyCurrentMaterial();
			material = mat;
			meshRenderer.enabled = true;
		}

		void DestroyCurrentMesh()
		{
			if (mesh)
				DestroyImmediate(mesh);
		}

		/// <summary>
		/// Outside play mode the shared material may be one reused from EditModeUtility, so it is
		/// not destroyed.
		/// </summary>
		void DestroyCurrentMaterial()
		{
			if (Application.isPlaying && material)
				DestroyImmediate(material);
		}
	}
}
