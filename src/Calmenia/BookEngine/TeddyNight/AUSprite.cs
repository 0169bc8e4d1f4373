using UnityEngine;

namespace Calmenia.BookEngine.TeddyNight
{
	/// <summary>
	/// Draws one textured quad sized to an element of its atlas, picked by name or index, or to a
	/// whole texture, and placed according to the layer's anchor.
	/// </summary>
	[RequireComponent(typeof(AULayer), typeof(MeshRenderer), typeof(MeshFilter))]
	[ExecuteInEditMode]
	[AddComponentMenu("Calmenia/AU Sprite")]
	public class AUSprite : MonoBehaviour
	{
		[SerializeField]
		string _imageName = string.Empty;
		[SerializeField]
		exAtlas _atlas;

		AULayer _layer;
		MeshFilter _meshFilter;
		MeshRenderer _meshRenderer;

		public string imageName
		{
			get { return _imageName; }
		}

		/// <summary>
		/// A plain texture replaces the atlas: the quad takes the texture's size and the image its
		/// name.
		/// </summary>
		public Texture texture
		{
			get { return material ? material.mainTexture : null; }
			set {
				_imageName = string.Empty;
				_atlas = null;
				DestroyCurrentMesh();
				DestroyCurrentMaterial();
				if (!value) return;
				_imageName = value.name;
				CreateMesh(new Vector2(value.width, value.height));
				CreateMaterial(value);
			}
		}

		AULayer layer
		{
			get { return _layer ? _layer : (_layer = GetComponent<AULayer>()); }
		}

		MeshFilter meshFilter
		{
			get { return _meshFilter ? _meshFilter : (_meshFilter = GetComponent<MeshFilter>()); }
		}

		MeshRenderer meshRenderer
		{
			get { return _meshRenderer ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>()); }
		}

		/// <summary>
		/// Reading meshFilter.mesh in play mode makes an instance, so a mesh with no vertices counts
		/// as missing.
		/// </summary>
		Mesh mesh
		{
			get {
				if (!Application.isPlaying) return meshFilter.sharedMesh;
				return meshFilter.mesh.vertices.Length > 0 ? meshFilter.mesh : null;
			}
			set {
				if (!Application.isPlaying) meshFilter.sharedMesh = value;
				else meshFilter.mesh = value;
			}
		}

		Material material
		{
			get { return Application.isPlaying ? meshRenderer.material : meshRenderer.sharedMaterial; }
			set {
				if (!Application.isPlaying) meshRenderer.sharedMaterial = value;
				else meshRenderer.material = value;
			}
		}

		/// <summary>
		/// Setting the current name again does nothing and still reports success; an empty name
		/// clears the image.
		/// </summary>
		public bool SetImage(string targetImageName)
		{
			if (targetImageName == _imageName) return true;
			if (targetImageName == string.Empty) {
				texture = null;
				return true;
			}
			int index = _atlas ? _atlas.GetIndexByName(targetImageName) : -1;
			if (index == -1) {
				Debug.LogError("Can not set image to " + targetImageName + " because it is not on the current atlas");
				return false;
			}
			return SetImageAtAtlasIndex(index);
		}

		/// <summary>
		/// The quad takes the element's trimmed size (turned for a rotated element) and UVs.
		/// </summary>
		public bool SetImageAtAtlasIndex(int atlasIndex)
		{
			if (!_atlas || atlasIndex < 0 || atlasIndex >= _atlas.elements.Length) {
				Debug.LogError("Can not set image at atlas index " + atlasIndex);
				return false;
			}
			exAtlas.Element elem = _atlas.elements[atlasIndex];
			_imageName = elem.name;
			if (!mesh) CreateMissingMesh();
			UpdateUVs(elem.coords.x, elem.coords.y, elem.coords.xMax, elem.coords.yMax, elem.rotated);
			if (elem.rotated) {
				UpdateVertices(new Vector2(elem.trimRect.height, elem.trimRect.width));
			} else {
				UpdateVertices(new Vector2(elem.trimRect.width, elem.trimRect.height));
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the quad with the current anchor at the layer's size; the UVs stay.
		/// </summary>
		public void OnAnchorChanged()
		{
			UpdateVertices(layer.size);
		}

		/// <summary>
		/// A sprite with an image but no mesh, as after loading, gets its mesh back.
		/// </summary>
		void Awake()
		{
			if (_imageName != string.Empty && !mesh) CreateMissingMesh();
		}

		void OnDestroy()
		{
			DestroyCurrentMesh();
			DestroyCurrentMaterial();
		}

		void CreateMissingMesh()
		{
			if (_atlas) {
				int atlasIndex = _atlas.GetIndexByName(_imageName);
				if (atlasIndex != -1) {
					Rect r = _atlas.elements[atlasIndex].trimRect;
					CreateMesh(_atlas.elements[atlasIndex].rotated ? new Vector2(r.height, r.width) : new Vector2(r.width, r.height));
				} else {
					Debug.LogError("AUSprite " + name + " don't work properly because " + _imageName + " was not found on the atlas");
				}
			} else if (material) {
				CreateMesh(new Vector2(material.mainTexture.width, material.mainTexture.height));
			}
		}

		/// <summary>
		/// The vertices run top-left, top-right, bottom-left, bottom-right; a rotated element's
		/// UVs turn it back upright.
		/// </summary>
		void UpdateUVs(float xStart, float yStart, float xEnd, float yEnd, bool rotated)
		{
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
			if (mesh) {
				mesh.uv = uvs;
			} else {
				Debug.LogError("Can not update UVs because there is no mesh");
			}
		}

		/// <summary>
		/// The quad's corners for the anchor: top-left, top-right, bottom-left, bottom-right.
		/// </summary>
		internal static Vector3[] Vertices(AULayer.Anchor anchor, Vector2 size)
		{
			switch (anchor) {
			case AULayer.Anchor.Center:
				return new[] { new Vector3(-size.x / 2, size.y / 2, 0), new Vector3(size.x / 2, size.y / 2, 0), new Vector3(-size.x / 2, -size.y / 2, 0), new Vector3(size.x / 2, -size.y / 2, 0) };
			case AULayer.Anchor.BottomLeft:
				return new[] { new Vector3(0, size.y, 0), new Vector3(size.x, size.y, 0), new Vector3(0, 0, 0), new Vector3(size.x, 0, 0) };
			default:
				return new[] { new Vector3(0, 0, 0), new Vector3(size.x, 0, 0), new Vector3(0, -size.y, 0), new Vector3(size.x, -size.y, 0) };
			}
		}

		void UpdateVertices(Vector2 newSize)
		{
			if (mesh) {
				mesh.vertices = Vertices(layer.anchor, newSize);
				mesh.RecalculateBounds();
				layer.OnVerticesUpdate();
			}
		}

		/// <summary>
		/// Two triangles facing -Z, toward the camera; the vertex alpha is the layer's world
		/// opacity at the time. The UVs cover the atlas element of the image, else the whole
		/// texture.
		/// </summary>
		void CreateMesh(Vector2 textureSize)
		{
			Vector3 forward = new Vector3(0, 0, -1);
			Color c = Color.white;
			c.a = layer.worldOpacity;
			Mesh newMesh = new Mesh();
			newMesh.vertices = Vertices(layer.anchor, textureSize);
			newMesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
			newMesh.normals = new[] { forward, forward, forward, forward };
			newMesh.colors = new[] { c, c, c, c };
			// The old mesh goes only once the new one is built.
			DestroyCurrentMesh();
			mesh = newMesh;

			int atlasIndex = _atlas ? _atlas.GetIndexByName(_imageName) : -1;
			if (atlasIndex != -1) {
				exAtlas.Element elem = _atlas.elements[atlasIndex];
				UpdateUVs(elem.coords.x, elem.coords.y, elem.coords.xMax, elem.coords.yMax, elem.rotated);
			} else {
				UpdateUVs(0.0f, 0.0f, 1.0f, 1.0f, false);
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
			if (mesh) DestroyImmediate(mesh);
		}

		/// <summary>
		/// Only in play mode, where the material is this sprite's own copy.
		/// </summary>
		void DestroyCurrentMaterial()
		{
			if (Application.isPlaying && material) DestroyImmediate(material);
		}
	}
}
